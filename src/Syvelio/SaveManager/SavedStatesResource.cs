/*
 * Godot resource whose exported States dictionary, nested dictionaries keyed by StringName, is
 * saved with the resource.
 */
using Godot;
using Godot.Collections;

namespace Syvelio.SaveManager
{
    [GlobalClass, Tool]
    public partial class SavedStatesResource : Resource
    {
        [Export]
        public Dictionary<StringName, Dictionary> States { get; set; } = new();
    }
}

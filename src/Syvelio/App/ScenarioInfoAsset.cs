/*
 * Godot resource, editable in the inspector, naming a scenario, its languages and its scene file
 * path.
 */
using Godot;
using Godot.Collections;

namespace Syvelio.App
{
    [GlobalClass]
    public partial class ScenarioInfoAsset : Resource
    {
        [Export] public string DisplayName;
        [Export] public string[] Languages;
        [Export(PropertyHint.File, "*.tscn")] public string ScenePath;
    }
}

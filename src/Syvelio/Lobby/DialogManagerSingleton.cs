/*
 * Publishes the last readied DialogManager as static Instance, which stays null until _Ready.
 */
using Godot;

namespace Syvelio.Lobby;

public partial class DialogManagerSingleton : DialogManager
{
    public static DialogManagerSingleton Instance;

    public override void _Ready()
    {
        base._Ready();

        Instance = this;
    }
}

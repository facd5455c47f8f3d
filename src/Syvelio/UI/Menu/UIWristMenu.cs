/*
 * Defines the wrist kinds passed to buttons when they are connected, and exposes an exported
 * dialog manager through a getter.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Lobby;

namespace Syvelio.UI.Menu;

public partial class UIWristMenu : HBoxContainer
{
    // Types of wrist for different implementations
    public enum WristType
    {
        PC,
        Left,
        Right,
    }
    [Export] public DialogManager DialogManager; 
    public DialogManager GetDialogManager() => DialogManager;
}

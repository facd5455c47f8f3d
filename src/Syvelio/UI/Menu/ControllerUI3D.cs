/*
 * Abstract Node3D base that 3D menus extend; each subclass defines how a hand controller presses
 * its buttons, how it handles the left or right side, and how it hides.
 */
using Godot;

using Godot.Bridge;
using Godot.Collections;

namespace Syvelio.UI.Menu;

public abstract partial class ControllerUI3D : Node3D
{
    public abstract void PressButton(Syvelio.Player.VR.XrHandController handController, bool isLeftController);
    public abstract void EnsureOffOnSide(bool isLeftController);
    public abstract void HideUI();
}

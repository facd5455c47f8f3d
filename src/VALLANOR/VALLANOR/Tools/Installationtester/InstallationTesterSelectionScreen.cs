/*
 * Godot Control screen holding two buttons assigned in the editor; once the node is ready, each
 * button is asserted to be non-null.
 */
using Godot;

namespace VALLANOR.VALLANOR.Tools.Installationtester;

public partial class InstallationTesterSelectionScreen : Control
{
    [Export] public Button RCDButton;
    [Export] public Button ZLoopButton;
    
    public override void _Ready()
    {
        base._Ready();
        Syvelio.Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this, RCDButton);
        Syvelio.Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this, ZLoopButton);
    }
}

/*
 * Turns an assigned RCDSwitch on or off by writing the exported flag to its IsOn property when the
 * action is performed.
 */
using VALLANOR.VALLANOR.Tools.Installationtester;
using Syvelio.Foundation.Debug;
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class SetRCDSwitchStateAction: SyvelioAction
{
    [Export] private RCDSwitch _rcdSwitch;
    [Export] private bool _isOn;

    public override void _Ready()
    {
        base._Ready();
        // Runs after base._Ready, so the base action is set up before the switch reference is
        // asserted.
        AssertionExceptionCustom.AssertNotNull(this, _rcdSwitch);
    }
    
    public override void Perform()
    {
        _rcdSwitch.IsOn = _isOn;
    }
}

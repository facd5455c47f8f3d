/*
 * Sets the IsLeftUnmanned flag of an assigned MsBoxStationaryRule to a value chosen in the
 * inspector whenever the action is performed. The rule reference is asserted non-null once the
 * node is ready.
 */
using VALLANOR.VALLANOR.Tools.MSBox;
using Syvelio.Foundation.Debug;
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class SetMsBoxStationaryRuleAction: SyvelioAction
{
    [Export] private MsBoxStationaryRule _msBoxStationaryRule;
    [Export] private bool _isLeftUnmanned;

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _msBoxStationaryRule);
    }
    
    public override void Perform()
    {
        // Plain assignment, so performing the action again with the same flag leaves the rule
        // unchanged.
        _msBoxStationaryRule.IsLeftUnmanned = _isLeftUnmanned;
    }
}

/*
 * Authoring action that puts the exported InstallationMapManager into one of two states when
 * performed: Empty calls ResetMap and Completed calls CompleteMap.
 */
using System;
using VALLANOR.VALLANOR.Tools.MSBox;
using Godot;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class InstallationMapProgressAction : Syvelio.Authoring.Actions.SyvelioAction
{
    private enum MapState
    {
        Empty,
        Completed
    }

    [Export] private InstallationMapManager _installationMapManager;
    [Export] private MapState _mapState;

    public override void _Ready()
    {
        base._Ready();
        // The manager is asserted at readiness because every valid Perform branch calls it.
        AssertionExceptionCustom.AssertNotNull(this, _installationMapManager);
    }

    public override void Perform()
    {
        switch (_mapState)
        {
            case MapState.Empty:
                _installationMapManager.ResetMap();
                break;
            case MapState.Completed:
                _installationMapManager.CompleteMap();
                break;
            default:
                // Reached only when _mapState holds a value outside the two enum members, such as
                // a cast integer.
                throw new ArgumentOutOfRangeException();
        }
    }
}

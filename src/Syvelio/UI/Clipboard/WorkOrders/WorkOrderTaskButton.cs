/*
 * A toggle button that mirrors whether one exported task is completed and writes the user's
 * toggles back to the work order service. Refreshes set the pressed state without emitting a
 * signal, so syncing from the service never reaches _Toggled or writes back. Toggling on completes
 * the task. Toggling off resets it and then re-reads the state.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using System;

namespace Syvelio.UI.Clipboard.WorkOrders;

[GlobalClass]
public partial class WorkOrderTaskButton : TextureButton
{
    [Export] private WorkOrderTaskMetadata _task;

    private ILocalPlayerInfoService _localPlayerInfo;
    private IWorkOrderService _workOrderService;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _task);
        _localPlayerInfo = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _workOrderService = AppServiceLocator.Get<IWorkOrderService>();
        _workOrderService.DataUpdated += HandleDataUpdated;
        VisibilityChanged += RefreshTask;
        RefreshTask();
    }

    private void HandleDataUpdated(object sender, EventArgs e) => RefreshTask();

    private void RefreshTask()
    {
        // Hidden buttons are not updated. They catch up through VisibilityChanged when shown.
        if (GodotObject.IsInstanceValid(this) && Visible)
        {
            SetPressedNoSignal(_workOrderService.IsTaskCompleted(_task.WorkOrderId, _task.Id));
        }
    }

    public override void _Toggled(bool toggledOn)
    {
        base._Toggled(toggledOn);

        string playerId;
        if (_localPlayerInfo.TryGetId(out playerId) is false)
        {
            // Falls back to a fixed id so the service call still happens.
            playerId = "unknown";
        }

        if (toggledOn is false)
        {
            // revert
            _workOrderService.ResetCompletedWorkOrderTask(_task.WorkOrderId, _task.Id, playerId);
            // Re-syncs the pressed state with the state the service holds after the reset.
            RefreshTask();
        }
        else
        {
            _workOrderService.CompleteTask(_task.WorkOrderId, _task.Id, playerId);
        }
    }
}

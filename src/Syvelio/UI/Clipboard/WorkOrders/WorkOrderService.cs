/*
 * This service passes work order activation, task completion and reset requests to one registered
 * WorkOrderSynchronizer, and reads tracked work orders and completed task ids back from it.
 * Registering subscribes to the synchronizer's TrackingChanged, so each tracking change is raised
 * again as DataUpdated. Until a synchronizer is registered, or after it is unregistered, write
 * calls do nothing. The Try readers then return false with empty arrays.
 */
using System;
using System.Linq;
using Syvelio.Foundation.Observability;

namespace Syvelio.UI.Clipboard.WorkOrders;

/// <summary>
/// Data used by events fired when a work order is activated.
/// </summary>
public class WorkOrderActivationEventData : EventArgs
{
    /// <summary>The activated work order's metadata.</summary>
    public readonly WorkOrderMetadata Metadata;
    /// <summary>The user that the work order was activated for.</summary>
    public readonly string UserId;

    /// <summary>Constructs a new instance.</summary>
    public WorkOrderActivationEventData(WorkOrderMetadata metadata, string userId)
    {
        Metadata = metadata;
        UserId = userId;
    }
}

/// <summary>
/// Data used by events fired when a work order task is completed.
/// </summary>
public class WorkOrderTaskCompletionEventData : EventArgs
{
    /// <summary>The completed task's id.</summary>
    public readonly string TaskId;
    /// <summary>The user that the task was completed for.</summary>
    public readonly string UserId;

    /// <summary>Constructs a new instance.</summary>
    public WorkOrderTaskCompletionEventData(string taskId, string userId)
    {
        TaskId = taskId;
        UserId = userId;
    }
}

/// <summary>
/// Service for <see cref="WorkOrderMetadata"/>.
/// </summary>
public class WorkOrderService : IWorkOrderService
{
    private WorkOrderSynchronizer _synchronizer;

    /// <inheritdoc/>
    public event EventHandler DataUpdated;

    /// <inheritdoc/>
    public void RegisterSynchronizer(WorkOrderSynchronizer synchronizer)
    {
        // Only one synchronizer reference is held, and a later call overwrites it.
        _synchronizer = synchronizer;
        _synchronizer.TrackingChanged += HandleTrackingChanged;
    }

    /// <inheritdoc/>
    public void UnregisterSynchronizer(WorkOrderSynchronizer synchronizer)
    {
        // This is a reference comparison, so a request to unregister any instance other than the
        // current one leaves the current one registered and subscribed.
        if (_synchronizer != synchronizer)
        {
            return;
        }

        _synchronizer.TrackingChanged -= HandleTrackingChanged;
        _synchronizer = null;
    }

    private void HandleTrackingChanged(object sender, EventArgs e)
    {
        // The sender is the service and the args carry no data, so listeners must query again
        // through TryGetActiveWorkOrders or TryGetCompletedTaskIds.
        DataUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <inheritdoc/>
    public void Activate(WorkOrderMetadata workOrder, string forUserId)
    {
        Log.Write($"Activating work order '{workOrder.Id}' for user '{forUserId}'", LogLevel.Debug);
        // With no synchronizer the activation is dropped with only the debug log, and no warning
        // is written.
        _synchronizer?.TrackActivatedWorkOrder(workOrder.Id, forUserId);
    }

    /// <inheritdoc/>
    public bool TryGetActiveWorkOrders(string forUserId, out WorkOrderMetadata[] workOrders)
    {
        // The empty array lets callers iterate the result without a null check, even when false is
        // returned.
        if (_synchronizer == null)
        {
            Log.Write("Didn't find a synchronizer...", LogLevel.Warning);
            workOrders = Array.Empty<WorkOrderMetadata>();
            return false;
        }

        workOrders = _synchronizer.GetTrackedWorkOrders(forUserId);
        Log.Write($"Found {workOrders.Length} work orders for user {forUserId}...");
        return true;
    }

    /// <inheritdoc/>
    public void CompleteTask(string workOrderId, string taskId, string byUserId)
    {
        Log.Write($"Completing task '{taskId}' for work order '{workOrderId}' by user '{byUserId}'", LogLevel.Debug);
        // byUserId appears only in the log and is not passed to the synchronizer, so completion is
        // tracked per work order and not per user.
        _synchronizer?.TrackCompletedTask(workOrderId, taskId);
    }

    /// <inheritdoc/>
    public void ResetCompletedWorkOrderTask(string workOrderId, string taskId, string byUserId)
    {
        if (_synchronizer == null)
        {
            Log.Write("Work orders: Didn't find a synchronizer. Skipping reset.");
            return;
        }

        _synchronizer.ResetWorkOrderTask(workOrderId, taskId);
    }

    /// <inheritdoc/>
    public bool IsTaskCompleted(string workOrderId, string taskId)
    {
        // This returns false both when no synchronizer is registered and when the task id is
        // absent. For example, completed ids ["a","b"] with taskId "c" give false.
        return TryGetCompletedTaskIds(workOrderId, out var taskIds) && taskIds.Contains(taskId);
    }

    /// <inheritdoc/>
    public bool TryGetCompletedTaskIds(string forWorkOrderId, out string[] taskIds)
    {
        if (_synchronizer == null)
        {
            Log.Write("Work orders: Didn't find a synchronizer. Skipping getting completed tasks.");
            taskIds = Array.Empty<string>();
            return false;
        }

        taskIds = _synchronizer.GetTrackedCompletedTaskIds(forWorkOrderId);
        Log.Write($"Found {taskIds.Length} completed tasks for work order '{forWorkOrderId}'...");

        return true;
    }

    /// <inheritdoc/>
    public void ResetCompletedWorkOrderTasks()
    {
        if (_synchronizer == null)
        {
            Log.Write("Work orders: Didn't find a synchronizer. Skipping reset.");
            return;
        }

        _synchronizer.ResetWorkOrderTasks();
    }

    /// <inheritdoc/>
    public bool TryResetCompletedWorkOrderTasks(string forWorkOrderId)
    {
        if (_synchronizer == null)
        {
            Log.Write("Work orders: Didn't find a synchronizer. Skipping reset.");
            return false;
        }

        // The synchronizer's result passes through unchanged, and false also means that no
        // synchronizer was registered.
        return _synchronizer.TryResetWorkOrderTasks(forWorkOrderId);
    }
}

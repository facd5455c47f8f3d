/*
 * Declares work order tracking keyed by user, work order and task id strings. Synchronizers are
 * registered and unregistered, work orders are activated per user, and tasks are completed or
 * reset by a named user. Completion can be queried, and resets cover one task, one work order or
 * all of them.
 */
using System;

namespace Syvelio.UI.Clipboard.WorkOrders;

public interface IWorkOrderService
{
    event EventHandler DataUpdated;
    void RegisterSynchronizer(WorkOrderSynchronizer synchronizer);
    void UnregisterSynchronizer(WorkOrderSynchronizer synchronizer);
    void Activate(WorkOrderMetadata workOrder, string forUserId);
    bool TryGetActiveWorkOrders(string forUserId, out WorkOrderMetadata[] workOrders);
    void CompleteTask(string workOrderId, string taskId, string byUserId);
    void ResetCompletedWorkOrderTask(string workOrderId, string taskId, string byUserId);
    bool IsTaskCompleted(string workOrderId, string taskId);
    bool TryGetCompletedTaskIds(string forWorkOrderId, out string[] taskIds);
    void ResetCompletedWorkOrderTasks();
    bool TryResetCompletedWorkOrderTasks(string forWorkOrderId);
}

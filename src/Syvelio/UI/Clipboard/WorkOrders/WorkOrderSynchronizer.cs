using Godot;
using Godot.Collections;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Synchronisation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvelio.UI.Clipboard.WorkOrders
{
    /// <summary>
    /// Synchronizes work orders: which work orders are active and which tasks in each work order are completed.
    /// This allows for tracking progress and completion across multiple players who may be looking at
    /// different branches of the work order.
    /// </summary>
    [GlobalClass]
    public partial class WorkOrderSynchronizer : Node, ISynchronizable
    {
        [Export]
        public Array<WorkOrderMetadata> SupportedWorkOrders = new();
        private IWorkOrderService? _workOrderService;
        /// <summary>
        /// Keyed by user ID, so each user has their own activated work orders. Completed tasks
        /// below are keyed by work order ID and are therefore shared by all users.
        /// </summary>
        private Godot.Collections.Dictionary<string, Array<string>> _activatedWorkOrderIds = new();
        private Godot.Collections.Dictionary<string, Array<string>> _completedWorkOrderTaskIds = new();
        private MultiplayerSynchronizer? _synchronizer;

        public event EventHandler? TrackingChanged;

        public override void _Ready()
        {
            // The handlers are wired here so that remote peers raise TrackingChanged when they
            // receive synchronized updates.
            _synchronizer = this.CreateSynchronizer(GetSynchronizableProperties());
            _synchronizer.Synchronized += HandleSynchronized;
            _synchronizer.DeltaSynchronized += HandleSynchronized;

            // Register with the work order service:
            _workOrderService = AppServiceLocator.Get<IWorkOrderService>();
            _workOrderService.RegisterSynchronizer(this);
        }

        public override void _ExitTree()
        {
            // Assumes _Ready has run and set the service.
            _workOrderService!.UnregisterSynchronizer(this);
        }

        /// <summary>
        /// Tracks an activated work order.
        /// This enables synchronization of this event across all clients.
        /// </summary>
        public virtual void TrackActivatedWorkOrder(string workOrderId, string forUserId)
        {
            // Ensure that only the host can track work orders.
            if (!IsMultiplayerAuthority())
            {
                // The caller is not the authority, so the request is forwarded and nothing is
                // changed locally. The local state updates only once the authority's change is
                // synchronized back.
                Rpc(MethodName.TrackActivatedWorkOrderCommand, workOrderId, forUserId);
                return;
            }

            // Only allow supported work orders.
            if (!IsTrackingSupportedForWorkOrder(workOrderId))
                return;

            Log.Write($"Tracking work order '{workOrderId}'", LogLevel.Debug, LogContext.None, true);

            if (_activatedWorkOrderIds.TryGetValue(forUserId, out Array<string>? activatedWorkOrderIds))
            {
                // The duplicate check keeps each list free of repeats, so tracking the same work
                // order twice has no further effect.
                if (!activatedWorkOrderIds.Contains(workOrderId))
                    activatedWorkOrderIds.Add(workOrderId);
            }
            else
            {
                _activatedWorkOrderIds[forUserId] = new Array<string> { workOrderId };
            }

            // The authority raises TrackingChanged itself rather than waiting on the
            // synchronizer's signals, which handle updates received from the authority.
            HandleSynchronized();
        }

        /// <summary>
        /// Tracks an activated work order.
        /// This enables synchronization of this event across all clients.
        /// </summary>
        [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
        private void TrackActivatedWorkOrderCommand(string workOrderId, string forUserId)
        {
            // Rpc reaches every peer, so each one receives this command, but only the authority
            // acts on it. The rest drop it, which keeps the authority the single writer.
            if (IsMultiplayerAuthority())
                TrackActivatedWorkOrder(workOrderId, forUserId);
        }

        /// <summary>
        /// Gets the work orders that have been tracked.
        /// This will have been synchronized across all clients during previous [TrackActivatedWorkOrder] calls.
        /// </summary>
        public virtual WorkOrderMetadata[] GetTrackedWorkOrders(string forUserId)
        {
            // A user with no entry gets an empty list, so the result is an empty array rather than
            // null.
            Array<string> activatedIds = _activatedWorkOrderIds.TryGetValue(forUserId, out Array<string>? ids) ? ids : new Array<string>();
            // The result follows the order of SupportedWorkOrders, not the order of activation.
            // Activated IDs with no matching entry in SupportedWorkOrders are left out.
            return SupportedWorkOrders.Where(w => activatedIds.Contains(w.Id)).ToArray();
        }

        /// <summary>
        /// Tracks a completed work order task.
        /// This enables synchronization of this event across all clients.
        /// </summary>
        public virtual void TrackCompletedTask(string workOrderId, string taskId)
        {
            // Ensure that only the host can track work orders.
            if (!IsMultiplayerAuthority())
            {
                Rpc(MethodName.TrackCompletedTaskCommand, workOrderId, taskId);
                return;
            }

            // Only allow supported work orders.
            if (!IsTrackingSupportedForWorkOrder(workOrderId))
                return;

            Log.Write($"Tracking completed task '{taskId}'", LogLevel.Debug, LogContext.None, true);

            // Track the completed task.
            if (_completedWorkOrderTaskIds.TryGetValue(workOrderId, out Array<string>? taskIds))
            {
                // Completing a task that is already tracked leaves the list unchanged.
                if (!taskIds.Contains(taskId))
                    taskIds.Add(taskId);
            }
            else
                _completedWorkOrderTaskIds[workOrderId] = new Array<string> { taskId };

            HandleSynchronized();
        }

        /// <summary>
        /// Tracks a completed work order task.
        /// This enables synchronization of this event across all clients.
        /// </summary>
        [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
        private void TrackCompletedTaskCommand(string workOrderId, string taskId)
        {
            if (IsMultiplayerAuthority())
                TrackCompletedTask(workOrderId, taskId);
        }

        /// <summary>
        /// Gets the completed work order tasks, per work order ID, that have been tracked.
        /// This will have been synchronized across all clients during a previous [TrackCompletedTask] call.
        /// </summary>
        public virtual string[] GetTrackedCompletedTaskIds(string forWorkOrderId)
        {
            // Returns a new array, so callers cannot change the tracked list through it. A work
            // order with no entry yields an empty array.
            return _completedWorkOrderTaskIds.TryGetValue(forWorkOrderId, out Array<string>? completedTasks) ? completedTasks.ToArray() : new string[] { };
        }

        public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            yield return new(PropertyName._activatedWorkOrderIds.ToString(), false, this);
            yield return new(PropertyName._completedWorkOrderTaskIds.ToString(), false, this);
        }

        private bool IsTrackingSupportedForWorkOrder(string workOrderId)
        {
            // Only allow supported work orders:
            if (SupportedWorkOrders.Any(w => w.Id == workOrderId))
                return true;

            // Unsupported IDs are logged and ignored instead of throwing, so a misconfigured
            // SupportedWorkOrders shows up only as this warning.
            Log.Write($"{nameof(WorkOrderSynchronizer)} was not set up to support work order with ID {workOrderId}. " +
                $"Make sure this work order is added to {nameof(SupportedWorkOrders)}.", LogLevel.Warning, LogContext.None, true);
            return false;
        }

        /// <summary>
        /// Resets tasks for all work orders.
        /// </summary>
        public void ResetWorkOrderTasks()
        {
            // On a non-authority peer this does nothing, and no request is forwarded to the
            // authority.
            if (IsMultiplayerAuthority())
                _completedWorkOrderTaskIds.Clear();
        }

        /// <summary>
        /// Resets work order tasks for the work order.
        /// This allows for tasks to be completed again.
        /// This enables synchronization of this event across all clients.
        /// </summary>
        public virtual void ResetWorkOrderTask(string workOrderId, string taskId)
        {
            // Ensure that only the host can track work orders.
            if (!IsMultiplayerAuthority())
            {
                Rpc(MethodName.UntrackCompletedTaskCommand, workOrderId, taskId);
                return;
            }

            // Only allow supported work orders.
            if (!IsTrackingSupportedForWorkOrder(workOrderId))
                return;

            Log.Write($"Tracking completed task '{taskId}'", LogLevel.Debug, LogContext.None, true);

            // Untrack the completed task.
            if (_completedWorkOrderTaskIds.TryGetValue(workOrderId, out Array<string>? taskIds))
                taskIds.Remove(taskId);
        }

        /// <summary>
        /// Resets work order tasks for the work order.
        /// This allows for tasks to be completed again.
        /// This enables synchronization of this event across all clients.
        /// </summary>
        [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
        private void UntrackCompletedTaskCommand(string workOrderId, string taskId)
        {
            if (IsMultiplayerAuthority())
                ResetWorkOrderTask(workOrderId, taskId);
        }

        /// <summary>
        /// Resets all completed work order tasks for the given work order ID.
        /// Returns true if the completed tasks were reset.
        /// This enables synchronization of this event across all clients.
        /// </summary>
        public bool TryResetWorkOrderTasks(string forWorkOrderId)
        {
            // Returns false on a non-authority peer and for a work order with no entry. An
            // existing but empty entry still returns true.
            if (!IsMultiplayerAuthority() || !_completedWorkOrderTaskIds.TryGetValue(forWorkOrderId, out Array<string>? trackedIds))
                return false;

            trackedIds.Clear();
            return true;
        }

        private void HandleSynchronized() => TrackingChanged?.Invoke(this, EventArgs.Empty);
    }
}

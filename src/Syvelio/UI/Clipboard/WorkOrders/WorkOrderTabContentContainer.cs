/*
 * Keeps one clipboard section on screen for each active work order of the local player. On ready
 * it gets the player and work order services, subscribes to data updates and visibility changes,
 * and refreshes once. Each refresh reads the player's active orders and frees the sections whose
 * order id has left that list. It then instantiates sections for ids not yet shown, using the
 * id-keyed dictionary shared by both steps. If no player id is available, a refresh leaves
 * everything as it is.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using System;
using System.Collections.Generic;
using System.Linq;
using Log = Syvelio.Foundation.Observability.Log;

namespace Syvelio.UI.Clipboard.WorkOrders;

[GlobalClass]
public partial class WorkOrderTabContentContainer : Common.TabContentContainer
{
    private ILocalPlayerInfoService _localPlayerInfo;
    private IWorkOrderService _workOrderService;
    private readonly Dictionary<string, Common.ClipboardSection2D> _instantiatedSections = new();

    public override void _Ready()
    {
        base._Ready();
        _localPlayerInfo = AppServiceLocator.Get<ILocalPlayerInfoService>();
        _workOrderService = AppServiceLocator.Get<IWorkOrderService>();
        _workOrderService.DataUpdated += HandleDataUpdated;
        // Showing or hiding the tab also triggers a rebuild.
        VisibilityChanged += RefreshWorkOrders;
        RefreshWorkOrders();
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        // Detaches from the service so it no longer calls into a node that has left the tree.
        _workOrderService.DataUpdated -= HandleDataUpdated;
    }

    private void HandleDataUpdated(object sender, EventArgs e)
    {
        RefreshWorkOrders();
    }

    private void RefreshWorkOrders()
    {
        if (_localPlayerInfo.TryGetId(out string playerId))
        {
            // A failed lookup or a null array counts as no orders. For example, with sections A
            // and B shown, a failed lookup frees both.
            if (!_workOrderService.TryGetActiveWorkOrders(playerId, out WorkOrderMetadata[] workOrders) || workOrders == null)
            {
                workOrders = Array.Empty<WorkOrderMetadata>();
            }

            // clean up pages for any removed work orders
            foreach (var instantiatedSection in _instantiatedSections)
            {
                // A section stays only if some current order has the same id. Shown {A,B} with
                // orders {B,C} frees A.
                if (workOrders.Any(item => item.Id == instantiatedSection.Key) == false)
                {
                    // Removes the node from the tree and drops its dictionary entry, so a later
                    // refresh can recreate it.
                    instantiatedSection.Value.QueueFree();
                    _instantiatedSections.Remove(instantiatedSection.Key);
                }
            }

            // instantiate all work orders
            foreach (WorkOrderMetadata metadata in workOrders)
            {
                ActivateWorkOrder(metadata);
            }
        }
    }

    private void ActivateWorkOrder(WorkOrderMetadata metadata)
    {
        if (metadata.ClipboardSection == null)
        {
            Log.Write("Work order ID or content was null. Check the resource to ensure these values are set.", LogLevel.Error, context: LogContext.None);
            return;
        }

        // Ids already shown are skipped, so repeated refreshes add nothing twice.
        if (_instantiatedSections.ContainsKey(metadata.Id))
        {
            Log.Write("Work order was already activated for this clipboard.", LogLevel.Debug, context: LogContext.None);
            return;
        }

        Common.ClipboardSection2D instance = metadata.ClipboardSection.Instantiate<Common.ClipboardSection2D>();
        // The dictionary entry, the child node and the Sections entry are added together so they
        // stay aligned.
        _instantiatedSections.Add(metadata.Id, instance);
        AddChild(instance);
        Sections.AppendItem(instance);
    }
}

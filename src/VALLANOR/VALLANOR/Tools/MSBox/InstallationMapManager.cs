/*
 * Keeps the list of Outlet values unlocked on the installation map and has it synchronized through
 * SynchronizationUtils. It also tells InstallationMapTabContentContainer listeners to redraw.
 * Entering the tree registers the synchronizer and subscribes to RequestMapUpdateDistribution, and
 * exiting unsubscribes. TryAddMapParts broadcasts by RPC, while ResetMap and CompleteMap notify
 * only locally.
 */
namespace VALLANOR.VALLANOR.Tools.MSBox;

using System.Collections.Generic;
using global::VALLANOR.VALLANOR.Scripts.Helper;
using Godot;
using Syvelio.Synchronisation;

[GlobalClass]
public partial class InstallationMapManager : Node, ISynchronizable {
    public readonly Godot.Collections.Array<Outlet> InstallationMapProgress = new();

    public override void _EnterTree() {
        base._EnterTree();
        SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
        InstallationMapTabContentContainer.RequestMapUpdateDistribution += DistributeMapUpdate;
    }

    public override void _Ready() {
        base._Ready();
        ResetMap();
    }

    public override void _ExitTree() {
        base._ExitTree();
        InstallationMapTabContentContainer.RequestMapUpdateDistribution -= DistributeMapUpdate;
    }

    /// <summary>
    /// Empty input returns before the RPC, so nothing is broadcast. Values already present are
    /// skipped, so progress [A] plus [A, B] gives [A, B].
    /// </summary>
    public void TryAddMapParts(Godot.Collections.Array<Outlet> mapPartTypes) {
        if (mapPartTypes.Count == 0) return;

        foreach (var mapPartType in mapPartTypes) {
            if (!InstallationMapProgress.Contains(mapPartType)) {
                InstallationMapProgress.Add(mapPartType);
            }
        }

        Rpc(MethodName.DistributeMapUpdate);
    }

    public void ResetMap() {
        InstallationMapProgress.Clear();
        DistributeMapUpdate();
    }

    public void CompleteMap() {
        foreach (var map in System.Enum.GetValues(typeof(Outlet))) {
            InstallationMapProgress.Add((Outlet) map);
        }

        DistributeMapUpdate();
    }

    /// <summary>
    /// Authority mode accepts remote calls only from the multiplayer authority, and CallLocal also
    /// runs the method on the caller.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    private void DistributeMapUpdate() {
        InstallationMapTabContentContainer.RequestUpdateMap?.Invoke(this);
    }


    public IEnumerable<SynchronizableProperty> GetSynchronizableProperties() {
        yield return new SynchronizableProperty(
            PropertyName.InstallationMapProgress, false, this
        );
    }
}

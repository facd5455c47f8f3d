using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers;
using Syvelio.Synchronisation;
using VALLANOR.VALLANOR.Scripts.SituationNodeSystem;
using VALLANOR.VALLANOR.Tools.Installationtester;

namespace VALLANOR.VALLANOR.Tools.Probes;

/// <summary>
/// A carried device with probes (installation tester, voltmeter, MS box). Each probe step shows its
/// own probes; the holder inserts them one by one into probe sockets. Socketing, retracting and the
/// step checks run on the server.
/// </summary>
[GlobalClass]
public abstract partial class ProbeCarrier : Node3D, ISynchronizable
{
    [Export] public Interactable SelfInteractable;
    [Export] protected ProbeCarrierGrabInteraction _selfGrabInteraction;
    [Export] public CollisionShape3D ScreenCollisionShape;

    [Synchronize(false)]
    public Probe.ProbeStep CurrentProbeStep { get; protected set; } = Probe.ProbeStep.None;

    /// <summary>
    /// The channel all probes of the step sit socketed on when it is read, -1 if none.
    /// </summary>
    public int CurrentCombinationChannel => FindCombinationChannel();

    /// <summary>
    /// Entered while the carrier is held with a probe visible. A carrier whose probes stay
    /// connected unmanned (MsBox) keeps it after the holder lets go, so the probes can be inserted
    /// into the left box; it ends once no probe is visible, when the step leaves the probes.
    /// </summary>
    public bool IsFullscreenMode => AllProbes.Any(p => GodotObject.IsInstanceValid(p) && p.Visible)
        && (SelfInteractable.Interactor != null || _isLeftInFullscreenMode);
    private bool _isLeftInFullscreenMode;

    public event Action OnProbeCarrierGrabbed;
    public event Action OnProbeCarrierReleased;
    public event Action OnHeldProbeChanged;
    public event Action OnProbeSocketed;

    /// <summary>
    /// Socketed probes in the order they were inserted, for retracting the most recent one.
    /// </summary>
    private readonly List<Probe> _socketOrder = new();

    public IEnumerable<Probe> AllProbes => GetAllProbes();
    public IEnumerable<Probe> CurrentProcedureProbes => GetAppropriateProbes(CurrentProbeStep) ?? Array.Empty<Probe>();

    /// <summary>
    /// The next probe of the step still to be inserted; null when all are socketed.
    /// </summary>
    public Probe CurrentlyHeldProbe => CurrentProcedureProbes.FirstOrDefault(p => GodotObject.IsInstanceValid(p) && !p.IsSocketed);

    protected abstract IEnumerable<Probe> GetAllProbes();
    protected abstract IEnumerable<Node3D> GetAllProbeDevices();
    protected abstract void OnProbeRetracted();
    protected abstract IEnumerable<IExternalDeviceCondition> GetAllExternalDeviceConditions();
    protected abstract bool RequiresUnmannedProbeConnectivity();
    protected abstract void PostProcess(double delta, bool isFullscreenMode);
    protected abstract Probe[] GetAppropriateProbes(Probe.ProbeStep probeSelection);
    protected abstract Node3D GetAppropriateProbeDevice(Probe.ProbeStep probeSelection);
    protected abstract IExternalDeviceCondition GetAppropriateExternalDeviceCondition(Probe.ProbeStep probeSelection);

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, SelfInteractable);
        AssertionExceptionCustom.AssertNotNull(this, _selfGrabInteraction);

        _selfGrabInteraction.PcDriverProvider = this;
        SelfInteractable.OnStart += HandleGrabbed;
        SelfInteractable.OnStop += HandleReleased;
        ProbeSocket.Clicked += HandleSocketClicked;
        ProbeSocket.Hovered += HandleSocketHovered;
        ProbeSocket.Unhovered += HandleSocketUnhovered;

        SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        // The socket events are static, so a freed carrier must not stay subscribed.
        ProbeSocket.Clicked -= HandleSocketClicked;
        ProbeSocket.Hovered -= HandleSocketHovered;
        ProbeSocket.Unhovered -= HandleSocketUnhovered;
    }

    public override void _Process(double delta)
    {
        var isFullscreenMode = IsFullscreenMode;
        _isLeftInFullscreenMode = isFullscreenMode && RequiresUnmannedProbeConnectivity();
        PostProcess(delta, isFullscreenMode);
    }

    public virtual IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        yield break;
    }

    public IInteractionDriver CreatePcCarryDriver(PcDriverContext context)
    {
        return new ProbeCarrierInteractionDriver(context, this);
    }

    #region Probe steps

    public void SetProbesEnabledStateIfChanged(Probe.ProbeStep probeSelection, bool resetAllProbeConnections)
    {
        if (probeSelection == CurrentProbeStep) return;
        SetProbesEnabledState(probeSelection, resetAllProbeConnections);
    }

    /// <summary>
    /// Shows only the probes and probe device of the step and activates only its external device
    /// condition. Hidden probes leave their sockets; with the reset every probe does.
    /// </summary>
    public void SetProbesEnabledState(Probe.ProbeStep probeSelection, bool resetAllProbeConnections)
    {
        // The step left may select probes GetAllProbes leaves out, so its probes are walked too.
        var leftProbes = CurrentProcedureProbes;
        CurrentProbeStep = probeSelection;
        var stepProbes = GetAppropriateProbes(probeSelection) ?? Array.Empty<Probe>();

        foreach (var probe in AllProbes.Concat(leftProbes).Concat(stepProbes).Where(GodotObject.IsInstanceValid).Distinct())
        {
            bool enabled = stepProbes.Contains(probe);
            if (probe.IsSocketed && (resetAllProbeConnections || !enabled))
            {
                probe.Desocket();
            }
            else if (!probe.IsSocketed)
            {
                probe.RemoveHover();
            }
            probe.Visible = enabled;
        }
        _socketOrder.RemoveAll(p => !GodotObject.IsInstanceValid(p) || !p.IsSocketed);

        var stepDevice = GetAppropriateProbeDevice(probeSelection);
        foreach (var device in GetAllProbeDevices() ?? Array.Empty<Node3D>())
        {
            if (device != null) device.Visible = device == stepDevice;
        }

        var stepCondition = GetAppropriateExternalDeviceCondition(probeSelection);
        foreach (var condition in GetAllExternalDeviceConditions() ?? Array.Empty<IExternalDeviceCondition>())
        {
            condition?.SetActive(ReferenceEquals(condition, stepCondition));
        }

        OnHeldProbeChanged?.Invoke();
    }

    /// <summary>
    /// True when every probe of the step that requires socketing sits in a socket whose conditions
    /// accept it on one channel shared by all of them, <see cref="CurrentCombinationChannel"/>.
    /// </summary>
    public bool ProbesAreSocketedCorrectly()
    {
        return CurrentCombinationChannel != -1;
    }

    private int FindCombinationChannel()
    {
        var channelsPerProbe = new List<int[]>();
        foreach (var probe in CurrentProcedureProbes.Where(p => GodotObject.IsInstanceValid(p) && p.RequiresSocketing))
        {
            int[] channels = null;
            if (probe.IsSocketed && ProbeHelper.TryGetSocket(this, probe, out var socket)
                && socket.CheckConditionGetChannels(CurrentProbeStep, probe.Color, true, out var fulfilled))
            {
                // The socket reuses its list on every call, so it is copied.
                channels = fulfilled.ToArray();
            }
            channelsPerProbe.Add(channels);
        }

        return ProbeHelper.FindCommonChannel(channelsPerProbe);
    }

    public bool ExternalDeviceConditionIsFulfilled()
    {
        var condition = GetAppropriateExternalDeviceCondition(CurrentProbeStep);
        return condition == null || (condition.IsActive() && condition.ConditionResult());
    }

    /// <summary>
    /// The situation (fixture) a socketed probe of the step is in.
    /// </summary>
    public bool TryGetCurrentSituation(out Situation situation)
    {
        foreach (var probe in CurrentProcedureProbes.Where(p => GodotObject.IsInstanceValid(p) && p.IsSocketed))
        {
            if (ProbeHelper.TryGetSocket(this, probe, out var socket) && GodotObject.IsInstanceValid(socket.Situation))
            {
                situation = socket.Situation;
                return true;
            }
        }

        situation = null;
        return false;
    }

    #endregion

    #region Sticky probes

    /// <summary>
    /// A sticky probe stays socketed when the holder retracts probes or lets go of the carrier.
    /// </summary>
    public bool TrySetProbeSticky(int probeIndex, bool makeSticky)
    {
        var probe = CurrentProcedureProbes.FirstOrDefault(p => GodotObject.IsInstanceValid(p) && p.Index == probeIndex);
        if (probe == null)
        {
            Log.Write($"{Name}: no probe with index {probeIndex} in step {CurrentProbeStep}", LogLevel.Warning);
            return false;
        }

        probe.PreventDesocketing = makeSticky;
        return true;
    }

    public void ResetProbeSticky()
    {
        foreach (var probe in AllProbes.Concat(CurrentProcedureProbes).Where(GodotObject.IsInstanceValid))
        {
            probe.PreventDesocketing = false;
        }
    }

    #endregion

    #region Retracting

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    public void RetractAllProbes()
    {
        foreach (var probe in AllProbes.Concat(CurrentProcedureProbes).Distinct().Where(p => GodotObject.IsInstanceValid(p) && p.IsSocketed && !p.PreventDesocketing))
        {
            probe.Desocket();
        }
        _socketOrder.RemoveAll(p => !GodotObject.IsInstanceValid(p) || !p.IsSocketed);

        OnProbeRetracted();
        OnHeldProbeChanged?.Invoke();
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    public void RetractMostRecentProbe()
    {
        _socketOrder.RemoveAll(p => !GodotObject.IsInstanceValid(p) || !p.IsSocketed);
        var probe = _socketOrder.LastOrDefault(p => !p.PreventDesocketing);
        if (probe == null) return;

        probe.Desocket();
        _socketOrder.Remove(probe);

        OnProbeRetracted();
        OnHeldProbeChanged?.Invoke();
    }

    #endregion

    #region Events

    /// <summary>
    /// Unmanned in fullscreen, the box is left for whoever inserts its probes.
    /// </summary>
    private bool IsHeldBy(int peerId)
    {
        return SelfInteractable.Interactor != null ? SelfInteractable.Interactor.GetMultiplayerAuthority() == peerId : IsFullscreenMode;
    }

    private void HandleGrabbed()
    {
        OnProbeCarrierGrabbed?.Invoke();
    }

    private void HandleReleased()
    {
        // Probes left in place need no one holding the carrier only where the carrier says so.
        if (!RequiresUnmannedProbeConnectivity())
        {
            RetractAllProbes();
        }

        CurrentlyHeldProbe?.RemoveHover();
        OnProbeCarrierReleased?.Invoke();
    }

    private void HandleSocketClicked(ProbeSocket socket, int peerId)
    {
        if (!IsHeldBy(peerId)) return;

        var probe = CurrentlyHeldProbe;
        if (probe == null || socket.IsSocketed || !socket.CheckShape(probe.Shape)) return;

        probe.Socket(socket.GetPath());
        _socketOrder.Add(probe);
        OnProbeSocketed?.Invoke();
        OnHeldProbeChanged?.Invoke();
    }

    private void HandleSocketHovered(ProbeSocket socket, int peerId)
    {
        if (!IsHeldBy(peerId)) return;
        CurrentlyHeldProbe?.AddHover(socket.GetPath());
    }

    private void HandleSocketUnhovered(ProbeSocket socket, int peerId)
    {
        if (!IsHeldBy(peerId)) return;

        var probe = CurrentlyHeldProbe;
        // Only a hover on this socket is cleared; another socket may have been hovered since.
        if (probe != null && probe.TargetPoint.ToString() == socket.GetPath().ToString())
        {
            probe.RemoveHover();
        }
    }

    #endregion
}

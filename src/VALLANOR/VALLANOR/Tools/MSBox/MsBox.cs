using System;
using System.Collections.Generic;
using System.Linq;
using VALLANOR.VALLANOR.Tools.Installationtester;
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Tools.MSBox;

/// <summary>
/// This class is the central point for the msbox, it defines which probes a connected to the msbox, gives the msbox
/// the power to start the probing action, makes sure that that msbox is snapped to the right object during fullscreen
/// and manages the rule that needs to be fulfilled for a successful measurement.
/// </summary>
[GlobalClass]
public partial class MsBox : ProbeCarrier
{
    [ExportGroup("External")] 
    [Export] private Node3D _nodeToSnapToWhileInFullscreenMode;
    
    [ExportGroup("Internal")] 
    [Export] private Probe[] _f0Probes;
    [Export] private Node3D _nodeToMoveDuringFullscreenMode;
    [Export] private MsBoxStationaryRule _msBoxStationaryRule;
    
    /// <inheritdoc />
    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _f0Probes);
        AssertionExceptionCustom.AssertNotNull(this, _nodeToSnapToWhileInFullscreenMode);
        AssertionExceptionCustom.AssertNotNull(this, _msBoxStationaryRule); 
    }

    /// <inheritdoc />
    protected override IEnumerable<Probe> GetAllProbes()
    {
        // Returns a copy so callers cannot change the exported probe array through the
        // enumeration.
        return _f0Probes.ToArray();
    }

    /// <inheritdoc />
    protected override IEnumerable<Node3D> GetAllProbeDevices()
    {
        // The box has no separate probe device; probes are reached only through GetAllProbes.
        return Array.Empty<Node3D>();
    }

    /// <inheritdoc />
    protected override void OnProbeRetracted()
    {
        //NOOP
    }

    /// <inheritdoc />
    protected override IEnumerable<IExternalDeviceCondition> GetAllExternalDeviceConditions()
    {
        return new[]
        {
            _msBoxStationaryRule
        };
    }
    
    /// <inheritdoc />
    protected override bool RequiresUnmannedProbeConnectivity() => true;

    /// <inheritdoc />
    protected override void PostProcess(double delta, bool isFullscreenMode)
    {
        if (isFullscreenMode)
        {
            // Snap both the grab prediction and the node itself every frame, so neither networking
            // nor physics can drift the box away from the fullscreen spot.
            _selfGrabInteraction.SetTransformPredictedOrServer(_nodeToSnapToWhileInFullscreenMode.GlobalTransform);
            SelfInteractable.GlobalTransform = _nodeToSnapToWhileInFullscreenMode.GlobalTransform;
            if (SelfInteractable.Interactor != null)
            {
                SelfInteractable.Interactor.CarryTarget = _nodeToSnapToWhileInFullscreenMode.GlobalTransform;
                // Clear any pending carry request and pin the carry target, so an active grab
                // cannot pull the box out of place while fullscreen.
                SelfInteractable.Interactor.CarryRequest = null;
            }
        }
    }
    
    /// <inheritdoc />
    protected override Probe[] GetAppropriateProbes(Probe.ProbeStep probeSelection)
    {
        // Only the F0 step offers probes; every other step gets an empty array instead of null.
        return probeSelection switch
        {
            Probe.ProbeStep.F0 => _f0Probes,
            _ => Array.Empty<Probe>()
        };
    }

    /// <inheritdoc />
    protected override Node3D GetAppropriateProbeDevice(Probe.ProbeStep probeSelection)
    {
        return null;
    }

    /// <inheritdoc />
    protected override IExternalDeviceCondition GetAppropriateExternalDeviceCondition(Probe.ProbeStep probeSelection)
    {
        // Only F0 measurements must satisfy the stationary rule; other steps have no external
        // condition.
        return probeSelection switch
        {
            Probe.ProbeStep.F0 => _msBoxStationaryRule,
            _ => null
        };
    }
}

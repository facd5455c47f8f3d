using Godot;
using Syvelio.Foundation.Debug;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALLANOR.VALLANOR.Tools.Probes
{
    [GlobalClass]
    public partial class ProbeCarrierManager : Node
    {
        [Export] private ProbeCarrier[] _probeCarriers;
        [Export] private AudioStreamPlayer _socketSound;
        private ProbeSocket[] _allProbeSockets = Array.Empty<ProbeSocket>();

        private readonly List<ProbeSocketCondition> _probeSocketConditionsMarkedDisabled = new List<ProbeSocketCondition>();

        public override void _Ready()
        {
            base._Ready();
            AssertionExceptionCustom.AssertNotNull(this, _probeCarriers);
            AssertionExceptionCustom.AssertNotNull(this, _socketSound);

            // Sockets are collected once here, so sockets added to the group later never get ghost
            // updates.
            _allProbeSockets = GetTree()
                .GetNodesInGroup("ProbeSocket")
                .OfType<ProbeSocket>()
                .ToArray();

            foreach (ProbeCarrier probeCarrier in _probeCarriers)
            {
                probeCarrier.OnProbeCarrierGrabbed += HandleProbeShapeChange;
                probeCarrier.OnProbeCarrierReleased += HandleProbeShapeChange;
                probeCarrier.OnHeldProbeChanged += HandleProbeShapeChange;
                probeCarrier.OnProbeSocketed += HandleProbeSocketed;
            }

            // Runs once at start so every socket begins in the state for the current holding
            // situation.
            HandleProbeShapeChange();
        }

        private void HandleProbeShapeChange()
        {
            // If no carrier is both held (or in fullscreen) and interacted with, None is sent so
            // all ghosts are hidden.
            Probe.ProbeShape newProbeShape = Probe.ProbeShape.None;
            foreach (ProbeCarrier probeCarrier in _probeCarriers)
            {
                Probe currentlyHeldProbe = probeCarrier.CurrentlyHeldProbe;
                // Requires an interactor or fullscreen so a probe resting in an ungrabbed carrier
                // shows no ghosts; when several carriers qualify, the last one in the array wins.
                if (GodotObject.IsInstanceValid(currentlyHeldProbe) && (probeCarrier.SelfInteractable.Interactor != null || probeCarrier.IsFullscreenMode))
                {
                    newProbeShape = currentlyHeldProbe.Shape;
                }
            }

            UpdateAllSockets(newProbeShape);
        }

        private void UpdateAllSockets(Probe.ProbeShape newProbeShape)
        {
            foreach (ProbeSocket probeSocket in _allProbeSockets)
            {
                probeSocket.TryShowGhost(newProbeShape);
            }
        }



        public void DisableAllProbes()
        {
            // Turning everything off also resets all existing probe connections.
            SetProbesEnabledState(Probe.ProbeStep.None, true);
        }

        public void SetProbesEnabledState(Probe.ProbeStep probeSelection, bool resetAllProbeConnections)
        {
            foreach (ProbeCarrier probeCarrier in _probeCarriers)
            {
                probeCarrier.SetProbesEnabledState(probeSelection, resetAllProbeConnections);
            }
        }

        public void MarkProbeSocketConditionDisabled(ProbeSocketCondition probeSocketCondition)
        {
            // Marking only queues the condition; nothing is disabled until
            // DisableAllMarkedProbeSocketConditions runs, and marking the same condition twice
            // adds it twice.
            _probeSocketConditionsMarkedDisabled.Add(probeSocketCondition);
        }

        /// <summary>
        /// Disables all probe socket conditions currently added to the marked list.
        /// The marked list is cleared after the probe socket conditions are disabled.
        /// </summary>
        public void DisableAllMarkedProbeSocketConditions()
        {
            foreach (ProbeSocketCondition probeSocketCondition in _probeSocketConditionsMarkedDisabled)
            {
                probeSocketCondition.SetConditionDisabled(true);
            }

            _probeSocketConditionsMarkedDisabled.Clear();
        }

        /// <summary>
        /// Every carrier's socketed event plays the same shared player, so a new insertion restarts
        /// a sound already playing.
        /// </summary>
        private void HandleProbeSocketed()
        {
            _socketSound.Play();
        }
    }
}

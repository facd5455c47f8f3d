/*
 * Controls which of up to four view nodes of an interactable situation is shown, stepping through
 * the states Covered, Uncovered, Detached and Split in that order. A state change requested by the
 * inspectable interaction goes through the CurrentSituationState setter. The setter wraps past
 * Split, skips states whose view node is unassigned, refreshes the views and probe sockets, and
 * raises a static event shared by all instances. The class also keeps per-color sets of the wire
 * ends linked to this situation.
 */
using VALLANOR.VALLANOR.Scripts.Helper;
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Synchronisation;
using Syvelio.Utilities;
using System;
using System.Collections.Generic;

namespace VALLANOR.VALLANOR.Scripts.SituationNodeSystem
{
    [GlobalClass]
    public partial class Situation : Interactable
    {
        [Export] public Outlet OutletId = Outlet.None;
        [Export] private SituationInspectableInteraction _situationInspectableInteraction;
        [Export] private Node3D _front;
        [Export] private Node3D _uncovered;
        [Export] private Node3D _back;
        [Export] private Node3D _wires;
        /// <summary>
        /// Starting state; _Ready applies it to the views directly, without the setter, so it is
        /// not moved on if its view node is unassigned.
        /// </summary>
        [Export] private SituationState _currentSituationState = SituationState.Covered;
        [Export] private SituationType _situationType = SituationType.WallSocket;

        public SituationType SituationType => _situationType;
        /// <summary>
        /// Filled from child nodes in _EnterTree; every view refresh forwards the current state to
        /// each of them.
        /// </summary>
        private ProbeSocket[] _probeSockets;

        [Synchronize(false)]
        public SituationState CurrentSituationState
        {
            get => _currentSituationState;
            set
            {
                // Wrap around to Covered after the last state
                _currentSituationState = value = (int)value > (int)SituationState.Split ? SituationState.Covered : value;

                // Skip states that have no view
                while ((_front == null && _currentSituationState == SituationState.Covered)
                    || (_uncovered == null && _currentSituationState == SituationState.Uncovered)
                    || (_back == null && _currentSituationState == SituationState.Detached)
                    || (_wires == null && _currentSituationState == SituationState.Split))
                {
                    // Advances cyclically and compares against value, which already holds the
                    // wrapped request: a request for Split with _wires and _front unassigned moves
                    // to Covered, then to Uncovered.
                    _currentSituationState = _currentSituationState == SituationState.Split ? SituationState.Covered : _currentSituationState + 1;
                    // Back at the requested state: no view available at all
                    if (_currentSituationState == value)
                    {
                        throw new AssertionException("Seems like all situations are null. What happened?");
                    }
                }
                // Views are refreshed before the event fires, so listeners see the nodes already
                // switched.
                CurrentSituationView();

                OnSituationInspectionChanged?.Invoke(this);
            }
        }
        public bool IsSafeToSplit { get; set; }
        /// <summary>
        /// Static, so one subscriber hears changes from every Situation; each call passes the
        /// instance that changed.
        /// </summary>
        public static Action<Situation> OnSituationInspectionChanged;

        /// <summary>
        /// Maps each wire color to the set of wire ends attached here; _Ready requires every entry
        /// to name this situation as its Situation or NextSituation.
        /// </summary>
        public readonly Dictionary<WireEnd.WireColor, HashSet<WireEnd>> Wires = new();

        public override void _EnterTree()
        {
            base._EnterTree();
            this.AssertNotNull(_situationInspectableInteraction);
            // Removed again in _ExitTree, so re-entering the tree does not add a second handler.
            _situationInspectableInteraction.OnRequestSituationStateChange += ChangeSituationState;
            // Must be non-empty; CurrentSituationView iterates it on every refresh.
            _probeSockets = this.GetChildrenOfType<ProbeSocket>();
            this.AssertArrayNotNullOrEmpty(_probeSockets);
        }

        public override void _ExitTree()
        {
            base._ExitTree();
            _situationInspectableInteraction.OnRequestSituationStateChange -= ChangeSituationState;
        }

        public override void _Ready()
        {
            base._Ready();

            // Sanity checks
            foreach (var wires in Wires.Values)
            {
                foreach (var wire in wires)
                {
                    if (wire.Situation != this && wire.NextSituation != this)
                    {
                        throw new AssertionException("WireNexus and wire mismatch");
                    }
                }
            }

            // Assert that at least 2 Situations are defined
            var situationIndexCount = 0;
            // Counts the assigned view nodes; fewer than two is rejected, so stepping the state
            // always has another view to reach.
            if (_front != null)
            {
                situationIndexCount++;
            }
            if (_uncovered != null)
            {
                situationIndexCount++;
            }
            if (_back != null)
            {
                situationIndexCount++;
            }
            if (_wires != null)
            {
                situationIndexCount++;
            }
            if (situationIndexCount < 2)
            {
                throw new AssertionException($"Situation count must be at least 2");
            }

            // Shows the exported starting state without the setter's skipping or its event.
            CurrentSituationView();
        }

        private void ChangeSituationState()
        {
            // Relies on the setter to wrap: from Split, adding one exceeds Split and becomes
            // Covered.
            CurrentSituationState += 1;
        }

        public void TryAddWire(WireEnd wireEnd)
        {
            // TryAdd inserts an empty set only when the color has none yet, so the lookup after it
            // always finds a set; adding the same wire end twice keeps one entry.
            Wires.TryAdd(wireEnd.Color, new HashSet<WireEnd>());
            Wires.TryGetValue(wireEnd.Color, out var wireSet);
            wireSet.Add(wireEnd);
        }

        public bool TryGetWires(WireEnd.WireColor color, out HashSet<WireEnd> wires)
        {
            return Wires.TryGetValue(color, out wires);
        }

        public void CurrentSituationView()
        {
            // Each probe socket gets the state first; then only the view node matching the state
            // stays visible, and unassigned nodes are skipped.
            foreach (var probeSocket in _probeSockets)
            {
                probeSocket.SituationStateView(_currentSituationState);
            }
            if (_front != null)
            {
                _front.Visible = _currentSituationState == SituationState.Covered;
            }
            if (_uncovered != null)
            {
                _uncovered.Visible = _currentSituationState == SituationState.Uncovered;
            }
            if (_back != null)
            {
                _back.Visible = _currentSituationState == SituationState.Detached;
            }
            if (_wires != null)
            {
                _wires.Visible = _currentSituationState == SituationState.Split;
            }
        }
    }
}

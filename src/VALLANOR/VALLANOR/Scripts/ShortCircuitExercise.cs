/*
 * A Godot node that runs a short-circuit fault-finding exercise. It draws a wire target from three
 * parallel socket arrays and applies a short between two of the wire ends there. It sets the group
 * and RCD toggles to match the chosen outlet's light group, then grades the outlet the player
 * picks on the installation map. While State is Active, situation-inspection and tester-screen
 * events enable matching probe steps and the play button. Targets come from an index pool without
 * replacement, and the pool refills once it is empty; a map answer exposes its result for two
 * frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALLANOR.VALLANOR.Scripts.Helper;
using VALLANOR.VALLANOR.Scripts.SituationNodeSystem;
using VALLANOR.VALLANOR.Tools.Installationtester;
using VALLANOR.VALLANOR.Tools.MSBox;
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Player.Common;
using VALLANOR.VALLANOR.Scripts.Authoring.Actions;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts;

[GlobalClass]
public partial class ShortCircuitExercise : Node
{
    public enum ShortCircuitExerciseState
    {
        Inactive,
        Active
    }

    public enum ShortCircuitType
    {
        PhaseAndZero,
        Ground
    }

    /// <summary>
    /// Public field set from outside; the tester-screen and inspection-change handlers and the
    /// map-answer handler do nothing while this is Inactive. The inspection handler still records
    /// the situation before this check.
    /// </summary>
    public ShortCircuitExerciseState State = ShortCircuitExerciseState.Inactive;
    /// <summary>
    /// True only for the two frames after a map answer; EvaluationResult is only meaningful while
    /// this is set.
    /// </summary>
    public bool HasEvaluationResult { get; private set; }
    public bool EvaluationResult { get; private set; }
    /// <summary>
    /// Holds the outlet chosen before the current one, so SelectRandomOutlet can avoid a third pick
    /// from the same light group.
    /// </summary>
    private Outlet _previouslySelectedOutlet = Outlet.None;
    private Outlet _selectedOutlet = Outlet.None;

    private WireEnd.WireColor _selectedWireColorA;
    private WireEnd.WireColor _selectedWireColorB;

    private readonly Random _random = new();
    /// <summary>
    /// Indices into the three short-circuit target arrays that have not been drawn yet;
    /// SelectRandomOutlet removes each one it uses.
    /// </summary>
    private readonly List<int> _poolOfWires = [];

    /// <summary>
    /// ResetToggles indexes _groupToggles[2], [8] and [9] directly, so this array needs at least
    /// ten entries; _rcdToggles needs at least two.
    /// </summary>
    [Export] private Toggle[] _groupToggles;
    [Export] private Toggle[] _rcdToggles;

    [Export] private VALLANORPopup _wrongSelectionPopup = null!;
    [Export] private VALLANORPopup _correctSelectionPopup = null!;

    [Export] private AudioStreamPlayer _successSound = null!;
    /// <summary>
    /// Parallel arrays: the same index in the brown, blue and green arrays addresses the three
    /// wires of one target, and _Ready rejects arrays of unequal length.
    /// </summary>
    [Export] private ProbeSocket[] _shortCircuitTargetsBrown = null!;
    [Export] private ProbeSocket[] _shortCircuitTargetsBlue = null!;
    [Export] private ProbeSocket[] _shortCircuitTargetsGreen = null!;
    [Export] private Situation[] _situations = null!;
    [Export] private InstallationTester _installationTester = null!;

    private Situation? _currentSituation;

    [Export] private Control _notSafeToSplitPopup = null!;
    private readonly ILocalPlayerService _localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();

    public (Outlet outlet, WireEnd.WireColor, WireEnd.WireColor) SelectedWire =>
        (_selectedOutlet, _selectedWireColorA, _selectedWireColorB);

    public int SelectedLightGroup => GetLightGroup(_selectedOutlet);

    /// <summary>
    /// Maps an outlet to its light group number: 0 for None, otherwise 2, 7 or 8. Any value not
    /// listed throws, so new Outlet members must be added here before they can be drawn or
    /// answered.
    /// </summary>
    int GetLightGroup(Outlet outlet)
    {
        return outlet switch
        {
            Outlet.None => 0,
            Outlet.A1 => 7,
            Outlet.A2 => 7,
            Outlet.A3 => 7,
            Outlet.A4 => 7,
            Outlet.A5 => 7,
            Outlet.A6 => 7,
            Outlet.A7 => 7,
            Outlet.A8 => 7,
            Outlet.B1 => 7,

            Outlet.G1 => 2,
            Outlet.C1 => 2,
            Outlet.G2 => 2,
            Outlet.C2 => 2,
            Outlet.H1 => 2,
            Outlet.D1 => 2,
            Outlet.I => 2,
            Outlet.J => 2,
            Outlet.H2 => 2,
            Outlet.D2 => 2,

            Outlet.G3 => 8,
            Outlet.C3 => 8,
            Outlet.K => 8,
            Outlet.E => 8,
            Outlet.F => 8,
            Outlet.L => 8,
            Outlet.B2 => 2,
            _ => throw new ArgumentOutOfRangeException(nameof(outlet), outlet, null)
        };
    }

    public override void _Ready()
    {
        base._Ready();

        // These checks fail fast on missing exported references, before any event handlers are
        // attached.
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _groupToggles);
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _rcdToggles);

        AssertionExceptionCustom.AssertNotNull(this, _wrongSelectionPopup);
        AssertionExceptionCustom.AssertNotNull(this, _correctSelectionPopup);

        AssertionExceptionCustom.AssertNotNull(this, _successSound);

        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _shortCircuitTargetsBrown);
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _shortCircuitTargetsBlue);
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _shortCircuitTargetsGreen);
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _situations);

        AssertionExceptionCustom.AssertNotNull(this, _installationTester);

        AssertionExceptionCustom.AssertNotNull(this, _notSafeToSplitPopup);

        // SelectWire reads all three arrays with one shared index, so unequal lengths would cause
        // out-of-range reads.
        if (_shortCircuitTargetsBrown.Length != _shortCircuitTargetsBlue.Length ||
            _shortCircuitTargetsBrown.Length != _shortCircuitTargetsGreen.Length)
        {
            throw new AssertionException("Short circuit targets must have the same length");
        }

        // Subscribes to static events, which outlive this node; _ExitTree detaches them again.
        InstallationMapTabContentContainer.OnMapPartButtonPressed += OnMapPartButtonPressed;

        Situation.OnSituationInspectionChanged += ViewSituationInspectionChange;
        SituationInspectableInteraction.OnSituationInspectionInteractionChanged += ViewSituationInspectionInteractionChange;
        InstallationTesterScreenStateChangedAction.OnScreenStateChanged += OnScreenStateChanged;

        _wrongSelectionPopup.OnRetryButtonPressed += Retry;
        _correctSelectionPopup.OnRetryButtonPressed += Retry;
        _wrongSelectionPopup.OnContinueButtonPressed += Continue;
        _correctSelectionPopup.OnContinueButtonPressed += Continue;
    }

    /// <summary>
    /// Detaches the static handlers so a node that has left the tree is no longer called.
    /// </summary>
    public override void _ExitTree()
    {
        base._ExitTree();

        InstallationMapTabContentContainer.OnMapPartButtonPressed -= OnMapPartButtonPressed;

        Situation.OnSituationInspectionChanged -= ViewSituationInspectionChange;
        SituationInspectableInteraction.OnSituationInspectionInteractionChanged -= ViewSituationInspectionInteractionChange;
        InstallationTesterScreenStateChangedAction.OnScreenStateChanged -= OnScreenStateChanged;
    }

    private void OnScreenStateChanged()
    {
        if (State != ShortCircuitExerciseState.Active) return;

        SetPlayButtonEnabledState();
    }

    /// <summary>
    /// The play button is enabled when the U screen shows and the situation is not split, or when
    /// the R200 screen shows and it is split. The tester's button and the screen button are kept in
    /// step. With no current situation, both are left unchanged.
    /// </summary>
    private void SetPlayButtonEnabledState()
    {
        if (_currentSituation == null) return;

        bool enableFor150A = _installationTester.Screen.IsScreenVisible(InstallationTesterScreenState.U) && _currentSituation.CurrentSituationState != SituationState.Split;

        bool enableFor300A = _installationTester.Screen.IsScreenVisible(InstallationTesterScreenState.R200) &&
                             _currentSituation.CurrentSituationState == SituationState.Split;

        bool enablePlayButton = enableFor150A || enableFor300A;

        _installationTester.PlayButton.Enabled = enablePlayButton;
        _installationTester.Screen.PlayButton.Disabled = !enablePlayButton;
    }

    /// <summary>
    /// When an interaction starts, it is handled like a normal inspection change; when it ends, the
    /// tracked situation is cleared.
    /// </summary>
    private void ViewSituationInspectionInteractionChange(Situation situation, bool isInteracting)
    {
        if (isInteracting)
        {
            ViewSituationInspectionChange(situation);
            return;
        }

        _currentSituation = null;
    }

    /// <summary>
    /// Records the situation even when the exercise is inactive, so MarkCurrentSituationSafeToSplit
    /// can still find it. When active, each state enables one probe step only for the matching
    /// situation type. For example, an Uncovered LampWall enables F1_Probes, while an Uncovered
    /// PendantLamp enables nothing.
    /// </summary>
    private void ViewSituationInspectionChange(Situation situation)
    {
        _currentSituation = situation;

        if (State != ShortCircuitExerciseState.Active) return;

        // Set whether the short circuit can be applied
        switch (situation.CurrentSituationState)
        {
            case SituationState.Covered:
                if (situation.SituationType == SituationType.PendantLamp)
                {
                    _installationTester.SetProbesEnabledStateIfChanged(Probe.ProbeStep.F1_Plug, true);
                }

                break;

            case SituationState.Uncovered:
                if (situation.SituationType == SituationType.LampWall)
                {
                    _installationTester.SetProbesEnabledStateIfChanged(Probe.ProbeStep.F1_Probes, true);
                }

                break;

            case SituationState.Detached:
                if (situation.SituationType == SituationType.LampCeiling)
                {
                    _installationTester.SetProbesEnabledStateIfChanged(Probe.ProbeStep.F1_Probes, true);
                }

                break;

            case SituationState.Split:
                // Splitting before the situation was marked safe shows a warning. This node
                // registers itself as the visible-mouse request so the popup can be clicked, and
                // the probes are set to step None.
                if (!situation.IsSafeToSplit)
                {
                    _localPlayerService.CurrentMouseModeVisibleRequest = this;
                    _notSafeToSplitPopup.Show();
                    _installationTester.SetProbesEnabledStateIfChanged(Probe.ProbeStep.None, true);
                }
                else
                {
                    _installationTester.SetProbesEnabledStateIfChanged(Probe.ProbeStep.F1_ClipsForResistance, true);
                }

                break;

            case SituationState.Any:
                break;

            default:
                // Any SituationState value not handled above throws instead of being silently
                // ignored.
                throw new ArgumentOutOfRangeException();
        }


        SetPlayButtonEnabledState();
    }

    /// <summary>
    /// Returns every situation to Covered and not safe to split. The exception is
    /// CorrespondenceSwitch situations, which start out safe to split.
    /// </summary>
    public void ResetShortCircuitExercise()
    {
        foreach (var situation in _situations)
        {
            situation.CurrentSituationState = SituationState.Covered;
            situation.IsSafeToSplit = false;
            
            if (situation.SituationType == SituationType.CorrespondenceSwitch)
            {
                situation.IsSafeToSplit = true;
            }
        }
    }

    /// <summary>
    /// Prefers the tracked situation if it is still a live Godot instance, and otherwise asks the
    /// installation tester. If neither yields a situation, only the attempt is logged.
    /// </summary>
    public void MarkCurrentSituationSafeToSplit()
    {
        Log.Write("Try set safe to split", LogLevel.Info);
        if (IsInstanceValid(_currentSituation) && _currentSituation is not null)
        {
            Log.Write("Set safe to split A", LogLevel.Info);
            _currentSituation.IsSafeToSplit = true;
        }
        else if (_installationTester.TryGetCurrentSituation(out Situation situation))
        {
            Log.Write("Set safe to split B", LogLevel.Info);
            situation.IsSafeToSplit = true;
        }
    }

    /// <summary>
    /// Rebuilds the pool when it is empty, so every target is used once before any repeats.
    /// </summary>
    public void SelectRandomOutlet(ShortCircuitType type)
    {
        // Initialize the pool of outlets
        if (_poolOfWires.Count == 0)
        {
            CreatePoolOfOutletOptions();
        }

        // Try 100 times to select a wire that is not in the same group as the previously selected wire
        var index = 0;
        // poolIndex is a position in _poolOfWires, while nextWireTargetIndex is the target index
        // stored there; the first is what gets removed, the second indexes the socket arrays.
        int poolIndex, nextWireTargetIndex, selectedGroup, previousGroup, candidateGroup;
        // A candidate is rejected only when its group equals both the current and the previous
        // group. For example, current A1 (group 7) and previous A2 (group 7) reject a group-7
        // candidate but accept one from group 2. After 100 draws the last candidate is kept
        // anyway. The candidate's group comes from the outlet of the brown socket's wire end.
        do
        {
            index++;
            poolIndex = _random.Next(0, _poolOfWires.Count);
            nextWireTargetIndex = _poolOfWires[poolIndex];

            selectedGroup = GetLightGroup(_selectedOutlet);
            previousGroup = GetLightGroup(_previouslySelectedOutlet);
            candidateGroup = GetLightGroup(GetOutletIdFromProbeSocket(_shortCircuitTargetsBrown[nextWireTargetIndex]));
        } while (index < 100 &&
                 selectedGroup == candidateGroup &&
                 previousGroup == candidateGroup);

        // 50% chance for each of the two wire colors
        int color = _random.Next(0, 2);
        // The color is 0 or 1 and only matters for Ground shorts. The pool entry is removed after
        // SelectWire, using its position in the list rather than its value.
        SelectWire(nextWireTargetIndex, type, color);

        _poolOfWires.RemoveAt(poolIndex);
    }


    /// <summary>
    /// Takes the first WireEnd found under the socket (searching with the recursive flag) and
    /// returns its situation's outlet; First throws if the socket has none.
    /// </summary>
    private Outlet GetOutletIdFromProbeSocket(ProbeSocket probeSocket)
    {
        var wireEnd = probeSocket.GetChildrenOfType<WireEnd>(true).First();
        return wireEnd.Situation.OutletId;
    }

    /// <summary>
    /// The map part index is cast directly to Outlet, so map indices must match Outlet enum values.
    /// The message shows the chosen wiring next to the correct wiring and its two colors. A correct
    /// answer also plays the success sound.
    /// </summary>
    private async void OnMapPartButtonPressed(int mapPartIndex)
    {
        if (State != ShortCircuitExerciseState.Active) return;

        var outlet = (Outlet)mapPartIndex;
        string? strA = outlet.GetWireConnectionString();
        string? strB = _selectedOutlet.GetWireConnectionString();
        var message = $"Du valgte \"{strA}\".\nDet rigtige svar var \"{strB}\" ({GetColorName(_selectedWireColorA)} til {GetColorName(_selectedWireColorB)}).";

        HasEvaluationResult = true;
        if (outlet == _selectedOutlet)
        {
            Log.Write("Map part correct: " + outlet, LogLevel.Info);
            _correctSelectionPopup.Show();
            _correctSelectionPopup.SetText(message);
            _successSound.Play();
            EvaluationResult = true;
        }
        else
        {
            Log.Write("Map part WRONG: " + outlet, LogLevel.Info);
            _wrongSelectionPopup.Show();
            _wrongSelectionPopup.SetText(message);
            EvaluationResult = false;
        }

        // Keep the evaluation result available for a couple of frames so listeners can pick it up
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);

        HasEvaluationResult = false;
    }

    /// <summary>
    /// Refills the pool with 0 through n-1, where n is the shared length of the target arrays.
    /// </summary>
    private void CreatePoolOfOutletOptions()
    {
        _poolOfWires.Clear();
        for (int i = 0; i < _shortCircuitTargetsBrown.Length; i++)
        {
            _poolOfWires.Add(i);
        }
    }


    /// <summary>
    /// PhaseAndZero shorts brown to blue at the same index. Ground shorts green to brown when color
    /// is 0 and to blue otherwise; for example, Ground, color 0, index 3 shorts green[3] to
    /// brown[3]. Wire end A's outlet becomes the selected outlet.
    /// </summary>
    public void SelectWire(int targetIndex, ShortCircuitType type, int color)
    {
        ProbeSocket[] normalTargets = type == ShortCircuitType.PhaseAndZero ? _shortCircuitTargetsBrown : _shortCircuitTargetsGreen;
        ProbeSocket[] shortTargets = type == ShortCircuitType.PhaseAndZero
            ? _shortCircuitTargetsBlue
            : (color == 0 ? _shortCircuitTargetsBrown : _shortCircuitTargetsBlue);

        ProbeSocket targetProbeA = normalTargets[targetIndex];
        ProbeSocket targetProbeB = shortTargets[targetIndex];

        var wireEndA = targetProbeA.GetChildrenOfType<WireEnd>(true).First();
        var wireEndB = targetProbeB.GetChildrenOfType<WireEnd>(true).First();

        AssertionExceptionCustom.AssertNotNull(this, wireEndA);
        AssertionExceptionCustom.AssertNotNull(this, wireEndB);

        SelectWire(type, wireEndA, wireEndB);
    }

    /// <summary>
    /// The outlet and colors must be stored before ResetToggles, because it reads
    /// SelectedLightGroup from _selectedOutlet. The static ResetShortCircuit callback is invoked,
    /// if set, before the new short is applied.
    /// </summary>
    private void SelectWire(ShortCircuitType type, WireEnd wireEndA, WireEnd wireEndB)
    {
        _previouslySelectedOutlet = _selectedOutlet;
        _selectedOutlet = wireEndA.Situation.OutletId;
        _selectedWireColorA = wireEndA.Color;
        _selectedWireColorB = wireEndB.Color;

        Log.Write("Selected wire: " + _selectedOutlet + " " + _selectedWireColorA + " " + _selectedWireColorB, LogLevel.Info);
        ResetToggles(type);

        Log.Write("Trying to apply short circuit: " + _selectedOutlet + " " + _selectedWireColorA + " " + _selectedWireColorB, LogLevel.Info);
        WireEnd.ResetShortCircuit?.Invoke();
        wireEndA.ApplyShortCircuit(wireEndB);
    }


    /// <summary>
    /// Turns every group toggle on, then turns off one toggle based on the light group.
    /// PhaseAndZero turns off group toggle 2, 8 or 9 for groups 2, 7 and 8. Ground turns off RCD
    /// toggle 0 for group 2 and RCD toggle 1 for groups 7 and 8. Group 0 turns nothing off, and RCD
    /// toggles are never switched back on here.
    /// </summary>
    private void ResetToggles(ShortCircuitType type)
    {
        // Reset all group toggles
        foreach (var toggle in _groupToggles)
        {
            toggle.SetIsOnState(true);
        }

        switch (SelectedLightGroup)
        {
            case 2:
                if (type == ShortCircuitType.PhaseAndZero)
                    _groupToggles[2].SetIsOnState(false);
                else
                    _rcdToggles[0].SetIsOnState(false);

                break;

            case 7:
                if (type == ShortCircuitType.PhaseAndZero)
                    _groupToggles[8].SetIsOnState(false);
                else
                    _rcdToggles[1].SetIsOnState(false);

                break;

            case 8:
                if (type == ShortCircuitType.PhaseAndZero)
                    _groupToggles[9].SetIsOnState(false);
                else
                    _rcdToggles[1].SetIsOnState(false);

                break;
        }
    }

    /// <summary>
    /// Attached to the Continue button of both result popups; it only logs.
    /// </summary>
    private void Continue()
    {
        Log.Write("Continue", LogLevel.Info);
    }

    /// <summary>
    /// Attached to the Retry button of both result popups; it only logs.
    /// </summary>
    private void Retry()
    {
        Log.Write("Retry", LogLevel.Info);
    }

    // Converts WireColor to Danish color names
    private string GetColorName(WireEnd.WireColor color)
    {
        return color switch
        {
            WireEnd.WireColor.Brown => "Brun",
            WireEnd.WireColor.Blue => "Blå",
            WireEnd.WireColor.Green => "Grøn",
            _ => throw new ArgumentOutOfRangeException(nameof(color), color, null)
        };
    }
}

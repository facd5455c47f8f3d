/*
 * Supplies the ProbeCarrier base with everything this installation tester owns: probe sets, one
 * probe device and external device conditions, each chosen per Probe.ProbeStep through the
 * GetAppropriate* overrides. _Ready checks that the inspector references are assigned, then hooks
 * up the back button and the situation inspection event. While the step is P8_3_PowerCable or
 * P8_4, inspecting a lamp situation enables the matching probe step automatically. Retracting
 * probes clears the resistance and isolation screens.
 */
using Godot;
using VALLANOR.VALLANOR.Scripts.SituationNodeSystem;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;
using Syvelio.Interaction.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using VALLANOR.VALLANOR.Tools.Installationtester.Screens;
using VALLANOR.VALLANOR.Tools.Probes;

namespace VALLANOR.VALLANOR.Tools.Installationtester
{
    [GlobalClass]
    public partial class InstallationTester : ProbeCarrier
    {
        /// <summary>
        /// Reads Screen on every access, so it only works once Screen is assigned, which _Ready
        /// asserts.
        /// </summary>
        public Godot.Collections.Array<Button> TestParamsPanel => Screen.TestParamsPanels;

        /// <summary>
        /// Probe set per procedure step, assigned in the inspector; GetAppropriateProbes hands one
        /// of these arrays to the base for the current step.
        /// </summary>
        [Export] private Probe[] _procedure1Probes;
        [Export] private Probe[] _procedure3Probes;
        [Export] private Probe[] _procedure7_1Probes;
        [Export] private Probe[] _procedure7_2Probes;
        [Export] private Probe[] _procedure4_1Probes;
        [Export] private Probe[] _procedure4_2Probes;
        [Export] private Probe[] _procedure5PowerCable;
        [Export] private Probe[] _procedure5Probes;
        [Export] private Probe[] _procedure8Probes;
        [Export] private Probe[] _procedure8_2Probes;
        [Export] private Probe[] _procedure8_3Probes;
        [Export] private Probe[] _procedure8_4Probes;
        [Export] private Probe[] _procedure9Probes;
        [Export] private Probe[] _procedure10IsolationTestProbes;
        
        // Has probe that gets curled to fit R_isolation
        [Export] private Node3D _procedure10ProbeDevice;
        
        // These are basically the same as procedure 1, but using different steps, lists, and names.
        [Export] private Probe[] _troubleshooting1Plug;
        /// <summary>
        /// The troubleshooting sets are returned for the F1_* steps in GetAppropriateProbes.
        /// </summary>
        [Export] private Probe[] _troubleshooting1Probes;
        [Export] private Probe[] _troubleshooting1Clips;
        [Export] private Probe[] _troubleshooting1ProbesAndClips;

        /// <summary>
        /// PlayButton and BackButton must be assigned, since _Ready asserts them; only BackButton
        /// is subscribed to in this class.
        /// </summary>
        [Export] public Interactable PlayButton;
        [Export] public Interactable BackButton;
        [Export] public InstallationTesterScreen Screen;

        /// <summary>
        /// Waiting, complete and concluded sounds; _Ready asserts that each is assigned.
        /// </summary>
        [Export] public AudioStreamPlayer3D TestingWaiting2_65Sound;
        [Export] public AudioStreamPlayer3D TestingWaiting0_86Sound;
        [Export] public AudioStreamPlayer3D TestingWaiting0_55Sound;
        [Export] public AudioStreamPlayer3D TestingWaiting0_78Sound;
        [Export] public AudioStreamPlayer3D TestingWaitingProcedure3Sound;
        [Export] public AudioStreamPlayer3D TestingWaitingProcedure4ShortSound;
        [Export] public AudioStreamPlayer3D TestingCompleteSound;
        [Export] public AudioStreamPlayer3D TestingConcludedSound;
        
        /// <summary>
        /// External device conditions; GetAppropriateExternalDeviceCondition picks the RCD switches
        /// for the P1 steps and the adapter cable for P9.
        /// </summary>
        [Export] private EvAdapterCable _evAdapterCable;
        [Export] private RCDSwitch _rcdSwitchBottom;
        [Export] private RCDSwitch _rcdSwitchTop;
        
        /// The place to spawn probes when placing them down
        [Export] private Node3D[] _probeAttachmentPoints;
        
        /// <summary>
        /// Flattens every probe array in field order into one list, so a probe listed in several
        /// arrays appears several times; AddRange throws on a null array, so each listed array must
        /// be assigned.
        /// </summary>
        protected override IEnumerable<Probe> GetAllProbes()
        {
            var result = new List<Probe>();
            result.AddRange(_procedure1Probes);
            result.AddRange(_procedure3Probes);
            result.AddRange(_procedure7_1Probes);
            result.AddRange(_procedure7_2Probes);
            result.AddRange(_procedure4_1Probes);
            result.AddRange(_procedure4_2Probes);
            result.AddRange(_procedure5PowerCable);
            result.AddRange(_procedure5Probes);
            result.AddRange(_procedure8Probes);
            result.AddRange(_procedure8_2Probes);
            result.AddRange(_procedure8_3Probes);
            result.AddRange(_procedure8_4Probes);
            result.AddRange(_procedure9Probes);
            result.AddRange(_procedure10IsolationTestProbes);
            result.AddRange(_troubleshooting1Plug);
            result.AddRange(_troubleshooting1Probes);
            result.AddRange(_troubleshooting1Clips);
            result.AddRange(_troubleshooting1ProbesAndClips);
            return result;
        }
        
        /// <summary>
        /// The isolation-test device is the only probe device, returned as a one-element array.
        /// </summary>
        protected override IEnumerable<Node3D> GetAllProbeDevices()
        {
            return new[] { _procedure10ProbeDevice };
        }
        
        protected override void OnProbeRetracted()
        {
            // A retracted probe leaves no reading, so both screens go back to their idle state.
            ResetScreens();
        }

        private void ResetScreens()
        {
            // "_" is the resistance text used when there is no measurement.
            Screen.R200Screen.SetResistance("_");
            Screen.RIsoScreen.CurrentStage = InstallationTesterRIsoScreen.ScreenStage.Default;
        }
        
        /// <summary>
        /// All three conditions are returned whatever the current step; the per-step choice happens
        /// in GetAppropriateExternalDeviceCondition.
        /// </summary>
        protected override IEnumerable<IExternalDeviceCondition> GetAllExternalDeviceConditions()
        {
            return new IExternalDeviceCondition[] { _evAdapterCable, _rcdSwitchBottom, _rcdSwitchTop };
        }
        
        protected override bool RequiresUnmannedProbeConnectivity()
        {
            return false;
        }
        
        public bool Procedure9ProbesAreSocketedCorrectly()
        {
            // The && short-circuits, so the socketing check only runs while the step is P9; any
            // other step yields false.
            return CurrentProbeStep == Probe.ProbeStep.P9 && ProbesAreSocketedCorrectly();
        }
        
        public override void _Ready()
        {
            // The base setup runs before these checks and subscriptions.
            base._Ready();
            
            // Each assertion names this node as context, so a missing inspector reference is
            // reported against the tester rather than failing later inside a step.
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure1Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure3Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure7_1Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure7_2Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure4_1Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure4_2Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure5PowerCable);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure5Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure8Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure8_2Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure9Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure10IsolationTestProbes);
            AssertionExceptionCustom.AssertNotNull(this, _procedure10ProbeDevice);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _troubleshooting1Plug);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _troubleshooting1Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _troubleshooting1Clips);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _troubleshooting1ProbesAndClips);
            
            AssertionExceptionCustom.AssertNotNull(this, PlayButton);
            AssertionExceptionCustom.AssertNotNull(this, BackButton);
            AssertionExceptionCustom.AssertNotNull(this, Screen);
            AssertionExceptionCustom.AssertNotNull(this, ScreenCollisionShape);
            AssertionExceptionCustom.AssertNotNull(this, TestingWaiting2_65Sound);
            AssertionExceptionCustom.AssertNotNull(this, TestingWaiting0_86Sound);
            AssertionExceptionCustom.AssertNotNull(this, TestingWaiting0_55Sound);
            AssertionExceptionCustom.AssertNotNull(this, TestingWaiting0_78Sound);
            AssertionExceptionCustom.AssertNotNull(this, TestingWaitingProcedure3Sound);
            AssertionExceptionCustom.AssertNotNull(this, TestingWaitingProcedure4ShortSound);
            AssertionExceptionCustom.AssertNotNull(this, TestingCompleteSound);
            AssertionExceptionCustom.AssertNotNull(this, TestingConcludedSound);
            
            AssertionExceptionCustom.AssertNotNull(this, _evAdapterCable);
            AssertionExceptionCustom.AssertNotNull(this, _rcdSwitchBottom);
            AssertionExceptionCustom.AssertNotNull(this, _rcdSwitchTop);
            
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _probeAttachmentPoints);
            
            // The situation event is reached through the type name rather than an instance, so its
            // handler is removed again in _ExitTree.
            BackButton.OnStart += OnBackButtonClicked;
            Situation.OnSituationInspectionChanged += ViewSituationInspectionChange;
        }

        public override void _ExitTree()
        {
            base._ExitTree();
            // Mirrors the subscription made in _Ready.
            Situation.OnSituationInspectionChanged -= ViewSituationInspectionChange;
        }

        private void ViewSituationInspectionChange(Situation situation)
        {
            // Inspection changes are ignored in every other step.
            if (CurrentProbeStep is Probe.ProbeStep.P8_3_PowerCable or Probe.ProbeStep.P8_4)
                AutoUpdateProbeStepInP8(situation);
        }

        private void AutoUpdateProbeStepInP8(Situation situation)
        {
            // Example: a covered LampEarthing situation enables P8_3_PowerCable, and an uncovered
            // LampWall or a detached LampCeiling enables P8_4; the "IfChanged" call suggests a
            // repeated inspection in the same state has no further effect.
            switch (situation.CurrentSituationState)
            {
                case SituationState.Covered when situation.SituationType == SituationType.LampEarthing:
                    SetProbesEnabledStateIfChanged(Probe.ProbeStep.P8_3_PowerCable, true);
                    break;
                case SituationState.Uncovered when situation.SituationType == SituationType.LampWall:
                case SituationState.Detached when situation.SituationType == SituationType.LampCeiling:
                    SetProbesEnabledStateIfChanged(Probe.ProbeStep.P8_4, true);
                    break;
                // A state whose type guard failed above lands here, for example Covered on a
                // LampWall, and changes nothing.
                case SituationState.Covered:
                case SituationState.Uncovered:
                case SituationState.Detached:
                case SituationState.Any:
                case SituationState.Split:
                    break;
                default:
                    // Only a SituationState value outside the listed cases reaches this throw.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Left empty, so this tester does no extra per-frame post-processing.
        /// </summary>
        protected override void PostProcess(double delta, bool isFullscreenMode)
        {
            
        }

        private void OnBackButtonClicked()
        {
            // The ?. makes a press with no listener do nothing.
            Screen.OnBackButtonPressed?.Invoke();
        }
        
        protected override Probe[] GetAppropriateProbes(Probe.ProbeStep probeSelection)
        {
            // Both P1 RCD steps share one probe set and differ only in their external condition;
            // any step not listed gets an empty array instead of null.
            return probeSelection switch
            {
                Probe.ProbeStep.P1_BottomRCD => _procedure1Probes,
                Probe.ProbeStep.P1_TopRCD => _procedure1Probes,
                Probe.ProbeStep.P3 => _procedure3Probes,
                Probe.ProbeStep.P7_1 => _procedure7_1Probes,
                Probe.ProbeStep.P7_2 => _procedure7_2Probes,
                Probe.ProbeStep.P4_1 => _procedure4_1Probes,
                Probe.ProbeStep.P4_2 => _procedure4_2Probes,
                Probe.ProbeStep.P5_PowerCable => _procedure5PowerCable,
                Probe.ProbeStep.P5_Ceiling => _procedure5Probes,
                Probe.ProbeStep.P8_1IKMax => _procedure8Probes,
                Probe.ProbeStep.P8_2IKMin => _procedure8_2Probes,
                Probe.ProbeStep.P8_3_PowerCable => _procedure8_3Probes,
                Probe.ProbeStep.P8_4 => _procedure8_4Probes,
                Probe.ProbeStep.P9 => _procedure9Probes,
                Probe.ProbeStep.P10_2_IsolationTest_BottomRCD => _procedure10IsolationTestProbes,
                Probe.ProbeStep.P10_4_IsolationTest_TopRCD_UNUSED => _procedure10IsolationTestProbes,
                
                Probe.ProbeStep.F1_Plug => _troubleshooting1Plug,
                Probe.ProbeStep.F1_Probes => _troubleshooting1Probes,
                Probe.ProbeStep.F1_ClipsForResistance => _troubleshooting1Clips,
                
                _ => Array.Empty<Probe>()
            };
        }
        
        protected override Node3D GetAppropriateProbeDevice(Probe.ProbeStep probeSelection)
        {
            // Only the two isolation-test steps use the device; every other step gets null.
            return probeSelection switch
            {
                Probe.ProbeStep.P10_2_IsolationTest_BottomRCD => _procedure10ProbeDevice,
                Probe.ProbeStep.P10_4_IsolationTest_TopRCD_UNUSED => _procedure10ProbeDevice,
                _ => null
            };
        }
        
        protected override IExternalDeviceCondition GetAppropriateExternalDeviceCondition(Probe.ProbeStep probeSelection)
        {
            // P1_BottomRCD maps to the bottom switch, P1_TopRCD to the top switch and P9 to the EV
            // adapter cable; other steps get null.
            return probeSelection switch
            {
                Probe.ProbeStep.P1_BottomRCD => _rcdSwitchBottom,
                Probe.ProbeStep.P1_TopRCD => _rcdSwitchTop,
                Probe.ProbeStep.P9 => _evAdapterCable,
                _ => null
            };
        }

        /// <summary>
        /// Winds the power cable back onto its drum: every power-cable probe loses its stickiness
        /// and leaves its socket.
        /// </summary>
        public void ResetCableDrum()
        {
            // IsInstanceValid skips probes that have already been freed, and only power-cable-head
            // probes are affected.
            foreach (var probe in AllProbes.Where(p => GodotObject.IsInstanceValid(p) && p.Shape == Probe.ProbeShape.PowerCableHead))
            {
                // The flag is cleared on every matching probe; only those currently socketed are
                // then desocketed, and the rest just lose the flag.
                probe.PreventDesocketing = false;
                if (probe.IsSocketed) probe.Desocket();
            }
        }

        public Node3D GetProbeAttachmentPoint(int attachmentIndex)
        {
            // Only indices 0 to 2 are accepted, whatever the array holds; for example, 3 or -1
            // logs an error and returns null, so callers must handle null.
            if (attachmentIndex < 0 || attachmentIndex > 2)
            {
                Log.Write("Attachment index out of range.", LogLevel.Error, LogContext.None, true);
                return null;
            }
            return _probeAttachmentPoints[attachmentIndex];
        }
    }
}

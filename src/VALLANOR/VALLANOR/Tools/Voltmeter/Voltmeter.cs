/*
 * Drives a voltmeter tool built on ProbeCarrier. It picks which exported probe set applies to each
 * Probe.ProbeStep and returns null or empty for probe devices and external conditions.
 * SetMeasurement turns an integer reading into on or off materials for seven threshold lights and
 * writes the number to VoltmeterScreen's label. _Ready asserts that every export is assigned
 * before any of these run, and RedLight's visibility is offered for synchronisation.
 */
using VALLANOR.VALLANOR.Tools.Installationtester;
using VALLANOR.VALLANOR.Tools.Probes;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;
using System.Collections.Generic;

namespace VALLANOR.VALLANOR.Tools.Voltmeter
{
    [GlobalClass]
    public partial class Voltmeter : ProbeCarrier
    {
        /// <summary>
        /// The red/black set serves several steps of procedures 4 and 10, while the other two
        /// arrays are tied to single procedures.
        /// </summary>
        [Export] private Probe[] _redBlackProbes;
        [Export] private Probe[] _procedure5Probes;
        [Export] private Probe[] _procedure10Probes;
        [Export] public VoltmeterScreen VoltmeterScreen;
        [Export] public MeshInstance3D RedLight;

        [Export] private Material _lightOffMaterial;
        [Export] private Material _lightOnMaterial;
        [Export] private MeshInstance3D _light12V;
        [Export] private MeshInstance3D _light24V;
        [Export] private MeshInstance3D _light50V;
        [Export] private MeshInstance3D _light120V;
        [Export] private MeshInstance3D _light230V;
        [Export] private MeshInstance3D _light400V;
        [Export] private MeshInstance3D _light690V;

        public override void _Ready()
        {
            base._Ready();
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _redBlackProbes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure5Probes);
            AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _procedure10Probes);

            AssertionExceptionCustom.AssertNotNull(this, VoltmeterScreen);
            AssertionExceptionCustom.AssertNotNull(this, RedLight);
            AssertionExceptionCustom.AssertNotNull(this, _lightOffMaterial);
            AssertionExceptionCustom.AssertNotNull(this, _lightOnMaterial);
            AssertionExceptionCustom.AssertNotNull(this, _light12V);
            AssertionExceptionCustom.AssertNotNull(this, _light24V);
            AssertionExceptionCustom.AssertNotNull(this, _light50V);
            AssertionExceptionCustom.AssertNotNull(this, _light120V);
            AssertionExceptionCustom.AssertNotNull(this, _light230V);
            AssertionExceptionCustom.AssertNotNull(this, _light400V);
            AssertionExceptionCustom.AssertNotNull(this, _light690V);
        }

        protected override void PostProcess(double delta, bool isFullscreenMode)
        {

        }

        /// <summary>
        /// Steps not listed fall to an empty array rather than null. For example, P4_1_3 yields the
        /// red/black set, while any unmatched step yields no probes.
        /// </summary>
        protected override Probe[] GetAppropriateProbes(Probe.ProbeStep probeSelection)
        {
            return probeSelection switch
            {
                Probe.ProbeStep.P5_1 => _procedure5Probes,
                Probe.ProbeStep.P10_1_VoltageTest_BottomRCD => _redBlackProbes,
                Probe.ProbeStep.P10_3_VoltageTest_TopRCD_UNUSED => _redBlackProbes,
                Probe.ProbeStep.P4_1_2 => _redBlackProbes,
                Probe.ProbeStep.P4_1_3 => _redBlackProbes,
                Probe.ProbeStep.P10_0_2 => _redBlackProbes,
                _ => [],
            };
        }
        
        /// <summary>
        /// This tool uses no probe device or external condition, so both lookups return null for
        /// every step.
        /// </summary>
        protected override Node3D GetAppropriateProbeDevice(Probe.ProbeStep probeSelection) => null;
        protected override IExternalDeviceCondition GetAppropriateExternalDeviceCondition(Probe.ProbeStep probeSelection) => null;
        
        /// <summary>
        /// Joins the procedure 5 and procedure 10 arrays in that order, and _redBlackProbes is not
        /// part of the result.
        /// </summary>
        protected override IEnumerable<Probe> GetAllProbes() => [.. _procedure5Probes, .. _procedure10Probes];
        protected override IEnumerable<Node3D> GetAllProbeDevices() => [];
        protected override void OnProbeRetracted()
        {
        }

        protected override IEnumerable<IExternalDeviceCondition> GetAllExternalDeviceConditions() => null;

        protected override bool RequiresUnmannedProbeConnectivity() => false;


        public override IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            // RedLight's Visible property is the only value this tool yields for synchronisation.
            yield return new(PropertyName.Visible, false, RedLight);
        }
        
        /// <summary>
        /// Lights turn on cumulatively. A reading of 200 lights 12V, 24V, 50V and 120V, and also
        /// 230V because 200 + 30 reaches 230, but not 400V because 240 falls short.
        /// </summary>
        public void SetMeasurement(int measurement)
        {
            SetLightEmissive(measurement, _light12V, 12);
            SetLightEmissive(measurement, _light24V, 24);
            SetLightEmissive(measurement, _light50V, 50);
            SetLightEmissive(measurement, _light120V, 120);
            // The margins of 30 and 40 make these two lights turn on from readings of 200 and 360
            // upwards.
            SetLightEmissive(measurement, _light230V, 230, 30);
            SetLightEmissive(measurement, _light400V, 400, 40);
            SetLightEmissive(measurement, _light690V, 690);

            // VoltmeterScreen synchronises this label's Text, so the shown number follows this
            // assignment.
            VoltmeterScreen.MeasurementLabel.Text = measurement.ToString(); ;

        }

        private void SetLightEmissive(int measurement, MeshInstance3D mesh, int threshold, int errorMargin = 0)
        {
            // Only surface 0 is overridden. The comparison is inclusive, so a reading exactly
            // equal to threshold minus margin turns the light on.
            mesh.SetSurfaceOverrideMaterial(0, measurement + errorMargin >= threshold ? _lightOnMaterial : _lightOffMaterial);
        }
    }
}

/*
 * Drives a handheld multimeter in the 3D scene: every frame it reads the pins under its two probes
 * and writes a voltage or a status onto a 3D label. Evaluate picks one path: off, disconnected, a
 * per-pin hardcoded value when one applies, or a reading computed from pin voltages and
 * frequencies. The mode property turns the dial whenever it changes and is shared through a
 * synchronizer. SwitchState and ResetState also copy the mode onto both probes so they stay in
 * step with the meter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.Electrical;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;

public partial class Multimeter : Tools, ISynchronizable
{
    private MultimeterMode _multimeterMode = MultimeterMode.Off;
    [Export] public MultimeterMode MultimeterMode
    {
        get => _multimeterMode;
        set
        {
            // Returning on an unchanged value skips a redundant dial update.
            if (_multimeterMode == value)
            {
                return;
            }

            _multimeterMode = value;
            UpdateDialVisual();
        }
    }
    [Export] private Node3D _dial;
    [Export] private Label3D _label;
    [Export] private MultimeterProbe _redProbe;
    [Export] private MultimeterProbe _blackProbe;

    private float _dialTargetRotation;
    private float _displayedVoltage = 0.0f;
    private float _lastRawVoltage = 0.0f;
    private float _voltageVariation = 0.0f;
    private bool _warningRequested = false;
    
    public override void _Ready()
    {
        base._Ready();
        // Fail fast on any unassigned exported node, since later code uses them without further
        // checks.
        AssertionExceptionCustom.AssertNotNull(this, _dial);
        AssertionExceptionCustom.AssertNotNull(this, _label);
        AssertionExceptionCustom.AssertNotNull(this, _redProbe);
        AssertionExceptionCustom.AssertNotNull(this, _blackProbe);
        // Needed because the setter returns early when the loaded mode equals the default Off,
        // which would leave the dial unrotated.
        UpdateDialVisual();
        this.CreateSynchronizer(GetSynchronizableProperties());
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        Evaluate(delta);
    }

    private void Evaluate(double delta)
    {
        if (MultimeterMode == MultimeterMode.Off)
        {
            _displayedVoltage = 0.0f;
            _warningRequested = false;
            SetLabelText("OFF");
            return;
        }

        // Both probes must sit on a pin; otherwise the reading resets to zero and the warning flag
        // clears.
        if (_redProbe?.ConnectedPin == null || _blackProbe?.ConnectedPin == null)
        {
            _displayedVoltage = 0.0f;
            _warningRequested = false;
            SetLabelText("DISCONNECTED");
            return;
        }

        var redPin = _redProbe.ConnectedPin;
        var blackPin = _blackProbe.ConnectedPin;
        
        // Pins in different circuits, or in none, return without touching the label or the stored
        // reading, so the last text stays on screen.
        if (!IsValidConnection(redPin, blackPin))
        {
            return;
        }
        // Vérifier d'abord s'il y a une mesure hardcodée
        if (HasHardcodedMeasurement(redPin, blackPin))
        {
            EvaluateHardcodedVoltage(redPin, blackPin);
            return;
        }

        EvaluateVoltage(redPin, blackPin);
    }

    private bool HasHardcodedMeasurement(ElectricalPin redPin, ElectricalPin blackPin)
    {
        var currentMode = GetCurrentMeasurementMode();
        
        // A null list makes the ?. call yield null, and comparing with true turns that into false
        // instead of failing.
        return redPin.HardcodedMeasurements?.Any(m => m.AppliesTo(redPin, blackPin, currentMode)) == true ||
               blackPin.HardcodedMeasurements?.Any(m => m.AppliesTo(redPin, blackPin, currentMode)) == true;
    }
    private void EvaluateHardcodedVoltage(ElectricalPin redPin, ElectricalPin blackPin)
    {
        var currentMode = GetCurrentMeasurementMode();
        
        // Chercher une mesure hardcodée applicable sur l'un des pins
        HardcodedMeasurement hardcodedMeasurement = null;

        // The red pin's list is searched first, so when both pins carry an applicable measurement
        // the red one wins.
        if (redPin.HardcodedMeasurements != null)
        {
            hardcodedMeasurement = redPin.HardcodedMeasurements
                .FirstOrDefault(m => m.AppliesTo(redPin, blackPin, currentMode));
        }

        if (hardcodedMeasurement == null && blackPin.HardcodedMeasurements != null)
        {
            hardcodedMeasurement = blackPin.HardcodedMeasurements
                .FirstOrDefault(m => m.AppliesTo(redPin, blackPin, currentMode));
        }

        if (hardcodedMeasurement != null)
        {
            _displayedVoltage = hardcodedMeasurement.Value;
            SetLabelText($"{_displayedVoltage} V {currentMode}");
            return;
        }
        // Falls back to the computed reading when neither list holds an applicable measurement.
        EvaluateVoltage(redPin, blackPin);
    }

    private void EvaluateVoltage(ElectricalPin redPin, ElectricalPin blackPin)
    {
         // Calcul du voltage original
            var currentMeasurementMode = GetCurrentMeasurementMode();
            
            // Pin voltages are signed (a source's negative pin holds -V), so the reading is their
            // difference whichever way round the probes sit: +5 and -5 show 10, two -5 pins show 0.
            var voltageDifference = Mathf.Abs(redPin.Voltage - blackPin.Voltage);
            
            // Gestion spéciale DC/AC opposé
            var hasAcFrequency = redPin.Frequency > 0 || blackPin.Frequency > 0;
            var hasNoAcFrequency = redPin.Frequency <= 0 && blackPin.Frequency <= 0;
            
            // Mode matches the signal (DC mode with no frequency on either pin, or AC mode with
            // one), so the difference shows unless either pin asks for the opposite display, which
            // blanks it to 0.
            if ((MultimeterMode == MultimeterMode.DcVoltage && hasNoAcFrequency) || 
                (MultimeterMode == MultimeterMode.AcVoltage && hasAcFrequency)) 
            {
                // Mode correspond à la fréquence
                if (redPin.DisplayDcAcAsOpposite || blackPin.DisplayDcAcAsOpposite)
                {
                    _displayedVoltage = 0.0f;
                }
                else
                {
                    _displayedVoltage = voltageDifference;
                }
            }
            else if ((MultimeterMode == MultimeterMode.AcVoltage || MultimeterMode == MultimeterMode.DcVoltage) && 
                     redPin.DisplayDcAcAsOpposite || blackPin.DisplayDcAcAsOpposite)
            {
                // Affichage opposé
                _displayedVoltage = voltageDifference;
            }
            else
            {
                // Example: DC mode on a pin with frequency 50 and no opposite flag on either pin
                // lands here and shows 0.
                _displayedVoltage = 0.0f;
            }

            // A reading of 10 in DC mode gives the text "10 V DC".
            SetLabelText($"{_displayedVoltage} V {currentMeasurementMode}");
    }

    private static bool IsValidConnection(ElectricalPin redPin, ElectricalPin blackPin)
    {
        // Requiring non-null on both sides keeps two unconnected pins from counting as the same
        // circuit through null equal to null.
        return 
               redPin.OwnedCircuit != null &&
               blackPin.OwnedCircuit != null &&
               redPin.OwnedCircuit == blackPin.OwnedCircuit;
    }

    private ElectricalMeasurementMode GetCurrentMeasurementMode()
    {
        // Off and any unlisted mode fall back to DC; Evaluate has already returned when the meter
        // is off.
        return MultimeterMode switch
        {
            MultimeterMode.DcVoltage => ElectricalMeasurementMode.DC,
            MultimeterMode.AcVoltage => ElectricalMeasurementMode.AC,
            _ => ElectricalMeasurementMode.DC
        };
    }
    
    private void SwitchState()
    {
        // Cycles by enum position: with N values, the last wraps to 0, which relies on the values
        // running 0 to N-1.
        var count = Enum.GetValues(typeof(MultimeterMode)).Length;
        var index = ((int)MultimeterMode + 1) % count;
        MultimeterMode = (MultimeterMode)index;
        // The probes keep their own copy of the mode, so it must be pushed after every change.
        _blackProbe.CurrentMode = MultimeterMode;
        _redProbe.CurrentMode = MultimeterMode;
    }

    private void SetLabelText(string text)
    {
        _label.Text = text;
    }
    
    private void UpdateDialVisual()
    {
        // Dial angles in degrees around the vertical axis; unlisted modes return to 0.
        var dialRotation = MultimeterMode switch
        {
            MultimeterMode.Off => +60,
            MultimeterMode.DcVoltage => -30,
            MultimeterMode.AcVoltage => +19,
            _ => 0
        };

        // Example: DcVoltage gives -30 degrees, about -0.524 radians.
        _dial.Rotation = new Vector3(0, Mathf.DegToRad(dialRotation), 0);
    }

    public override void ResetState()
    {
        AssertionExceptionCustom.AssertNotNull(this, StateMachine);
        // The state machine is returned to its start before the mode and the probes are cleared.
        StateMachine.GoToInitialState();
        MultimeterMode = MultimeterMode.Off;
        _blackProbe.CurrentMode = MultimeterMode;
        _redProbe.CurrentMode = MultimeterMode;
        _blackProbe.ResetVerification();
        _redProbe.ResetVerification();
        
    }

    public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        // Exposes the mode to the synchronizer by its property name, so renaming the property
        // keeps the two in step.
        yield return new SynchronizableProperty(
            nameof(MultimeterMode),
            false,
            this);
    }
}

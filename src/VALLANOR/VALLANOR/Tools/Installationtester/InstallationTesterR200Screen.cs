/*
 * Sets up an instrument-style test screen whose state is held in CurrentStage. Each assignment to
 * CurrentStage picks which of two visual groups is shown, rewrites the calibration and resistance
 * labels for that stage, and then flashes every label. In the Step9 stages, the main reading comes
 * from MeasurementHelper for the matching Outlet. In F1, the label keeps whatever SetResistance
 * last wrote. _Ready asserts every exported node before it creates a synchronizer for the waiting
 * icon's Visible property.
 */
using System;
using System.Collections.Generic;
using VALLANOR.VALLANOR.Scripts.Helper;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Tools.Installationtester;

/**
 * This part controls the state of the testing process
 */
[GlobalClass]
public partial class InstallationTesterR200Screen : Control, ISynchronizable
{
    /// <summary>
    /// The setter compares stages by their underlying integer values, so all Step9 members and F1
    /// must stay in one block that starts at Step9_A1 and ends at F1. Any value declared inside
    /// that block would also receive the "0.1" tolerance texts.
    /// </summary>
    public enum Stage
    {
        Default,
        Step6_Waiting,
        Step6_SemiDone,
        Step6_Done,
        Step7_Waiting,
        Step7_Done,
        Step9_A1,
        Step9_A2,
        Step9_A3,
        Step9_A4,
        Step9_A5,
        Step9_A6,
        Step9_A7,
        Step9_A8,
        Step9_B1,
        Step9_B2,
        Step9_C1,
        Step9_C2,
        Step9_C3,
        Step9_D1,
        Step9_D2,
        Step9_E,
        Step9_F,
        Step9_G1,
        Step9_G2,
        Step9_G3,
        Step9_H1,
        Step9_H2,
        Step9_I,
        Step9_J,
        Step9_K,
        Step9_L,
        F1
    }

    /// <summary>
    /// The Visible flag of this node is the only property that GetSynchronizableProperties hands to
    /// the synchronizer.
    /// </summary>
    [Export] public Control WaitingIcon;

    /// <summary>
    /// After each stage change, exactly one of these two containers is visible: the calibration
    /// group for the three Step6 stages and the default group for all others.
    /// </summary>
    [Export] private Control _defaultStateVisuals;
    [Export] private Control _calibrationStateVisuals;

    [Export] private Label _rkalLnLabel;
    [Export] private Label _rkalLpeLabel;

    [Export] private Label _rLabel;
    [Export] private Label _rPlusLabel;
    [Export] private Label _rMinusLabel;

    /// <summary>
    /// Assigning this field directly skips every label and visibility update, so stage changes
    /// should go through CurrentStage.
    /// </summary>
    private Stage _currentStage;

    [Synchronize(false)]
    public Stage CurrentStage
    {
        get => _currentStage;
        set
        {
            _currentStage = value;
            _defaultStateVisuals.Visible =
                _currentStage is Stage.Default or Stage.Step7_Waiting or Stage.Step7_Done;

            // True only for the three Step6 stages, and it alone decides which of the two visual
            // groups ends up visible.
            bool isCalibrationRelated = _currentStage
                is Stage.Step6_Waiting or Stage.Step6_SemiDone or Stage.Step6_Done;

            _defaultStateVisuals.Visible = !isCalibrationRelated;
            _calibrationStateVisuals.Visible = isCalibrationRelated;


            // Outside the Step6 stages, both calibration labels are emptied so that they show no
            // values left from an earlier calibration stage.
            if (!isCalibrationRelated)
            {
                _rkalLnLabel.Text = "";
                _rkalLpeLabel.Text = "";
            }

            // For example, Step9_C1 falls between Step9_A1 and F1, so both tolerance labels become
            // "0.1" here. The Step9 cases and F1 below only touch _rLabel, so these texts remain.
            if (_currentStage is >= Stage.Step9_A1 and <= Stage.F1)
            {
                _rPlusLabel.Text = "0.1";
                _rMinusLabel.Text = "0.1";
            }

            // Default and the Step6 cases show "___" placeholders. Step7_Waiting blanks the three
            // resistance labels, and Step7_Done shows fixed zero readings.
            switch (_currentStage)
            {
                case Stage.Default:
                    _rLabel.Text = "___";
                    _rPlusLabel.Text = "___";
                    _rMinusLabel.Text = "___";
                    break;
                case Stage.Step6_Waiting:
                    _rkalLnLabel.Text = "";
                    _rkalLpeLabel.Text = "";
                    _rLabel.Text = "___";
                    _rPlusLabel.Text = "___";
                    _rMinusLabel.Text = "___";
                    break;
                case Stage.Step6_SemiDone:
                    _rkalLnLabel.Text = ">1999";
                    _rkalLpeLabel.Text = "2.83";
                    _rLabel.Text = "___";
                    _rPlusLabel.Text = "___";
                    _rMinusLabel.Text = "___";
                    break;
                case Stage.Step6_Done:
                    _rkalLnLabel.Text = ">1999";
                    _rkalLpeLabel.Text = "0.00";
                    _rLabel.Text = "___";
                    _rPlusLabel.Text = "___";
                    _rMinusLabel.Text = "___";
                    break;
                case Stage.Step7_Waiting:
                    _rLabel.Text = "";
                    _rPlusLabel.Text = "";
                    _rMinusLabel.Text = "";
                    break;
                case Stage.Step7_Done:
                    _rLabel.Text = "0.00";
                    _rPlusLabel.Text = "0.0";
                    _rMinusLabel.Text = "0.0";
                    break;
                case Stage.Step9_A1:
                    // Each Step9 case passes the Outlet member with the same suffix as the stage
                    // and shows the string returned for it.
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.A1);
                    break;
                case Stage.Step9_A2:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.A2);
                    break;
                case Stage.Step9_A3:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.A3);
                    break;
                case Stage.Step9_A4:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.A4);
                    break;
                case Stage.Step9_A5:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.A5);
                    break;
                case Stage.Step9_A6:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.A6);
                    break;
                case Stage.Step9_A7:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.A7);
                    break;
                case Stage.Step9_A8:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.A8);
                    break;
                case Stage.Step9_B1:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.B1);
                    break;
                case Stage.Step9_B2:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.B2);
                    break;
                case Stage.Step9_C1:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.C1);
                    break;
                case Stage.Step9_C2:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.C2);
                    break;
                case Stage.Step9_C3:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.C3);
                    break;
                case Stage.Step9_D1:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.D1);
                    break;
                case Stage.Step9_D2:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.D2);
                    break;
                case Stage.Step9_E:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.E);
                    break;
                case Stage.Step9_F:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.F);
                    break;
                case Stage.Step9_G1:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.G1);
                    break;
                case Stage.Step9_G2:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.G2);
                    break;
                case Stage.Step9_G3:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.G3);
                    break;
                case Stage.Step9_H1:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.H1);
                    break;
                case Stage.Step9_H2:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.H2);
                    break;
                case Stage.Step9_I:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.I);
                    break;
                case Stage.Step9_J:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.J);
                    break;
                case Stage.Step9_K:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.K);
                    break;
                case Stage.Step9_L:
                    _rLabel.Text = MeasurementHelper.ResistanceFromCabinetString(Outlet.L);
                    break;
                // F1 keeps the reading the wire tester measured (SetResistance).
                case Stage.F1:
                    break;
                default:
                    // Reached only for a value that matches no declared member, such as an integer
                    // cast to Stage.
                    throw new ArgumentOutOfRangeException();
            }

            // The flash runs after all texts are set, and it runs on all five labels even when
            // their text did not change or was just emptied.
            TweenHelper.FlashLabel(_rkalLnLabel, Colors.Black);
            TweenHelper.FlashLabel(_rkalLpeLabel, Colors.Black);
            TweenHelper.FlashLabel(_rLabel, Colors.Black);
            TweenHelper.FlashLabel(_rPlusLabel, Colors.Black);
            TweenHelper.FlashLabel(_rMinusLabel, Colors.Black);
        }
    }

    /// <summary>
    /// Writes the main reading without changing the stage and without flashing the label. Every
    /// later stage assignment except F1 overwrites this text, while F1 keeps it.
    /// </summary>
    public void SetResistance(string resistance)
    {
        _rLabel.Text = resistance;
    }


    public override void _Ready()
    {
        base._Ready();

        // The checks run before the synchronizer is created, so a missing export is reported here
        // rather than when the synchronized property is first used.
        AssertionExceptionCustom.AssertNotNull(this, WaitingIcon);
        AssertionExceptionCustom.AssertNotNull(this, _defaultStateVisuals);
        AssertionExceptionCustom.AssertNotNull(this, _calibrationStateVisuals);
        AssertionExceptionCustom.AssertNotNull(this, _rkalLnLabel);
        AssertionExceptionCustom.AssertNotNull(this, _rkalLpeLabel);
        AssertionExceptionCustom.AssertNotNull(this, _rLabel);
        AssertionExceptionCustom.AssertNotNull(this, _rPlusLabel);
        AssertionExceptionCustom.AssertNotNull(this, _rMinusLabel);

        // Registers the properties listed by GetSynchronizableProperties; this runs after every
        // assertion above.
        SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
    }

    public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        // Names Visible through the generated PropertyName, with WaitingIcon as the node it
        // belongs to, and passes false as the second argument.
        yield return new SynchronizableProperty(PropertyName.Visible, false, WaitingIcon);
    }
}

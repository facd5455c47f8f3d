/*
 * Drives a Godot screen whose labels, side menus, checkmarks and diagram all follow a single Stage
 * value. Setting CurrentStage writes a fixed text to every label for that stage, switches which
 * panels are visible, and then flashes the labels so the change stands out. _Ready checks that the
 * exported nodes were wired in the scene and registers the screen with a synchronizer, passing it
 * the empty property list from GetSynchronizableProperties. The setter uses the exported fields
 * without null checks of its own, so it relies on the scene having assigned them.
 */
using Godot;
using System;
using System.Collections.Generic;
using VALLANOR.VALLANOR.Scripts.Helper;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Tools.Installationtester.Screens;

public partial class InstalllationTesterZLineScreen : Control, ISynchronizable
{
    /// <summary>
    /// Exported labels are assigned in the scene. The stage setter overwrites each label's text on
    /// every change, using "___" for a blank field and "?" for a field shown as open.
    /// </summary>
    [Export] private Label _testLabel;
    [Export] private Label _zLabel;
    [Export] private Label _lpsc;
    [Export] private Label _rLabel;
    [Export] private Label _xlLabel;
    [Export] private Label _ulnLabel;
    [Export] private Label _lMax3PLabel;
    [Export] private Label _lMin3PLabel;
    [Export] private Label _lMax2PLabel;
    [Export] private Label _lMin2PLabel;
    [Export] private Label _leftDiagramLabel;
    [Export] private Label _rightDiagramLabel;
    [Export] private Label _bottomDiagramLabel;
    [Export] private Label _lMaxLabel;
    [Export] private Label _lMinLabel;
    /// <summary>
    /// Only one side menu is visible at a time. The first shows for the two L/L stages (ZMaxDefault
    /// and Step1), and the second shows for every L/N stage.
    /// </summary>
    [Export] private Control _firstSideMenu;
    [Export] private Control _secondSideMenu;
    
    /// <summary>
    /// The small checkmark shows only in Step1. The big one shows in Step2 and the three Step3
    /// stages, and neither shows in ZMaxDefault or ZMinDefault.
    /// </summary>
    [Export] private Control _smallCheckmark;
    [Export] private Control _bigCheckmark;
    
    /// <summary>
    /// Hidden for ZMaxDefault and Step1, and shown for every other stage.
    /// </summary>
    [Export] private Control _diagram;
    
    [Export] private Button _testParamsPanel;
    /// <summary>
    /// Read-only access, so code outside the screen can reach the button without being able to
    /// replace it.
    /// </summary>
    public Button TestParamsPanel => _testParamsPanel;

    /// <summary>
    /// Backing field for CurrentStage. It is written before the stage is validated, so it holds the
    /// last assigned value even when the setter throws.
    /// </summary>
    private Stage _currentStage;
    
    public override void _Ready()
    {
        base._Ready();
        // Each assert reports a scene field left unassigned in the editor, so a missing node shows
        // up at load time rather than on the first stage change.
        AssertionExceptionCustom.AssertNotNull(this, _zLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lpsc);
        AssertionExceptionCustom.AssertNotNull(this, _rLabel);
        AssertionExceptionCustom.AssertNotNull(this, _xlLabel);
        AssertionExceptionCustom.AssertNotNull(this, _ulnLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMax3PLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMin3PLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMax2PLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMin2PLabel);
        AssertionExceptionCustom.AssertNotNull(this, _leftDiagramLabel);
        AssertionExceptionCustom.AssertNotNull(this, _rightDiagramLabel);
        AssertionExceptionCustom.AssertNotNull(this, _bottomDiagramLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMin3PLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMin3PLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMin3PLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMin3PLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMaxLabel);
        AssertionExceptionCustom.AssertNotNull(this, _lMinLabel);
        AssertionExceptionCustom.AssertNotNull(this, _testParamsPanel);
        // Runs after the asserts. The list it receives is empty because
        // GetSynchronizableProperties yields nothing.
        this.CreateSynchronizer(GetSynchronizableProperties());
    }

    /// <summary>
    /// Carries a Synchronize attribute with false as its argument, but it is not among the
    /// properties that GetSynchronizableProperties returns.
    /// </summary>
    [Synchronize(false)]
    public Stage CurrentStage
    {
        get { return _currentStage; }
        set
        {
            _currentStage = value;
            //base on Stage
            _diagram.Visible = _currentStage != Stage.ZMaxDefault && _currentStage != Stage.Step1;
            // Every case sets all label texts and all four visibility flags. Because of this, the
            // result depends only on the new stage and never on the one before it.
            switch (_currentStage)
            {
                case Stage.ZMaxDefault:
                    _testLabel.Text = "L/L";
                    _zLabel.Text = "___";
                    _lpsc.Text = "___";
                    _rLabel.Text = "___";
                    _xlLabel.Text = "___";
                    _ulnLabel.Text = "___";
                    _lMax3PLabel.Text = "___";
                    _lMin3PLabel.Text = "___";
                    _lMax2PLabel.Text = "___";
                    _lMin2PLabel.Text = "___";
                    _lMaxLabel.Text = "___";
                    _lMinLabel.Text = "___";
                    _leftDiagramLabel.Text = "_";
                    _rightDiagramLabel.Text = "_";
                    _bottomDiagramLabel.Text = "_";
                    _firstSideMenu.Visible = true;
                    _secondSideMenu.Visible = false;
                    _smallCheckmark.Visible = false;
                    _bigCheckmark.Visible = false;
                    break;
                // Step1 fills the Z and LPSC fields with fixed figures and marks the other
                // measured fields as open. L max and L min stay blank.
                case Stage.Step1:
                    _testLabel.Text = "L/L";
                    _zLabel.Text = "0.29";
                    _lpsc.Text = "1370";
                    _rLabel.Text = "?";
                    _xlLabel.Text = "?";
                    _ulnLabel.Text = "?";
                    _lMax3PLabel.Text = "?";
                    _lMin3PLabel.Text = "?";
                    _lMax2PLabel.Text = "?";
                    _lMin2PLabel.Text = "?";
                    _lMaxLabel.Text = "___";
                    _lMinLabel.Text = "___";
                    _leftDiagramLabel.Text = "_";
                    _rightDiagramLabel.Text = "_";
                    _bottomDiagramLabel.Text = "_";
                    _firstSideMenu.Visible = true;
                    _secondSideMenu.Visible = false;
                    _smallCheckmark.Visible = true;
                    _bigCheckmark.Visible = false;
                    break;
                // Same blank layout as ZMaxDefault, but for the L/N test. It switches to the
                // second side menu and shows the diagram.
                case Stage.ZMinDefault:
                    _testLabel.Text = "L/N";
                    _zLabel.Text = "___";
                    _lpsc.Text = "___";
                    _rLabel.Text = "___";
                    _xlLabel.Text = "___";
                    _ulnLabel.Text = "___";
                    _lMax3PLabel.Text = "___";
                    _lMin3PLabel.Text = "___";
                    _lMax2PLabel.Text = "___";
                    _lMin2PLabel.Text = "___";
                    _lMaxLabel.Text = "___";
                    _lMinLabel.Text = "___";
                    _leftDiagramLabel.Text = "_";
                    _rightDiagramLabel.Text = "_";
                    _bottomDiagramLabel.Text = "_";
                    _firstSideMenu.Visible = false;
                    _secondSideMenu.Visible = true;
                    _smallCheckmark.Visible = false;
                    _bigCheckmark.Visible = false;
                    break;
                // Step2 is the only stage that puts numbers into the diagram labels: 237 on the
                // left and bottom, 0 on the right. The 3P and 2P fields stay blank, while L max
                // and L min become open.
                case Stage.Step2:
                    _testLabel.Text = "L/N";
                    _zLabel.Text = "0.27";
                    _lpsc.Text = "851";
                    _rLabel.Text = "?";
                    _xlLabel.Text = "?";
                    _ulnLabel.Text = "?";
                    _lMax3PLabel.Text = "___";
                    _lMin3PLabel.Text = "___";
                    _lMax2PLabel.Text = "___";
                    _lMin2PLabel.Text = "___";
                    _lMaxLabel.Text = "?";
                    _lMinLabel.Text = "?";
                    _leftDiagramLabel.Text = "237";
                    _rightDiagramLabel.Text = "0";
                    _bottomDiagramLabel.Text = "237";
                    _firstSideMenu.Visible = false;
                    _secondSideMenu.Visible = true;
                    _smallCheckmark.Visible = false;
                    _bigCheckmark.Visible = true;
                    break;
                // The three Step3 cases differ only in their Z and LPSC texts (0.84/273, 0.78/294
                // and 0.64/359). All other labels and flags are identical across them, and the
                // diagram labels show "?".
                case Stage.Step3_B1:
                    _testLabel.Text = "L/N";
                    _zLabel.Text = "0.84";
                    _lpsc.Text = "273";
                    _rLabel.Text = "?";
                    _xlLabel.Text = "?";
                    _ulnLabel.Text = "?";
                    _lMax3PLabel.Text = "___";
                    _lMin3PLabel.Text = "___";
                    _lMax2PLabel.Text = "___";
                    _lMin2PLabel.Text = "___";
                    _lMaxLabel.Text = "?";
                    _lMinLabel.Text = "?";
                    _leftDiagramLabel.Text = "?";
                    _rightDiagramLabel.Text = "?";
                    _bottomDiagramLabel.Text = "?";
                    _firstSideMenu.Visible = false;
                    _secondSideMenu.Visible = true;
                    _smallCheckmark.Visible = false;
                    _bigCheckmark.Visible = true;
                    break;
                case Stage.Step3_D2:
                    _testLabel.Text = "L/N";
                    _zLabel.Text = "0.78";
                    _lpsc.Text = "294";
                    _rLabel.Text = "?";
                    _xlLabel.Text = "?";
                    _ulnLabel.Text = "?";
                    _lMax3PLabel.Text = "___";
                    _lMin3PLabel.Text = "___";
                    _lMax2PLabel.Text = "___";
                    _lMin2PLabel.Text = "___";
                    _lMaxLabel.Text = "?";
                    _lMinLabel.Text = "?";
                    _leftDiagramLabel.Text = "?";
                    _rightDiagramLabel.Text = "?";
                    _bottomDiagramLabel.Text = "?";
                    _firstSideMenu.Visible = false;
                    _secondSideMenu.Visible = true;
                    _smallCheckmark.Visible = false;
                    _bigCheckmark.Visible = true;
                    break;
                case Stage.Step3_L:
                    _testLabel.Text = "L/N";
                    _zLabel.Text = "0.64";
                    _lpsc.Text = "359";
                    _rLabel.Text = "?";
                    _xlLabel.Text = "?";
                    _ulnLabel.Text = "?";
                    _lMax3PLabel.Text = "___";
                    _lMin3PLabel.Text = "___";
                    _lMax2PLabel.Text = "___";
                    _lMin2PLabel.Text = "___";
                    _lMaxLabel.Text = "?";
                    _lMinLabel.Text = "?";
                    _leftDiagramLabel.Text = "?";
                    _rightDiagramLabel.Text = "?";
                    _bottomDiagramLabel.Text = "?";
                    _firstSideMenu.Visible = false;
                    _secondSideMenu.Visible = true;
                    _smallCheckmark.Visible = false;
                    _bigCheckmark.Visible = true;
                    break;
                // Throws for any value not named in Stage, such as (Stage)7. By that point
                // _currentStage and _diagram.Visible have already been changed, and the flashing
                // below does not run.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Runs after all texts are set, so the flash shows the new values. Every label
            // flashes, including ones whose text did not change, and assigning the same stage
            // again flashes them again.
            const int flashRepeats = 2;
            // The test label flashes with white, while all the other labels use black.
            TweenHelper.FlashLabel(_testLabel, Colors.White, flashRepeats);
            TweenHelper.FlashLabel(_zLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_lpsc, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_rLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_xlLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_ulnLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_lMax3PLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_lMin3PLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_lMax2PLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_lMin2PLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_lMaxLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_lMinLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_leftDiagramLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_rightDiagramLabel, Colors.Black, flashRepeats);
            TweenHelper.FlashLabel(_bottomDiagramLabel, Colors.Black, flashRepeats);
        }
    }
    
    /// <summary>
    /// Yields nothing because of yield break, so the synchronizer created in _Ready is given an
    /// empty set of properties.
    /// </summary>
    public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        yield break;
    }

    /// <summary>
    /// Declared order is the order of the underlying values 0 to 6. The two L/L stages come first,
    /// followed by the five L/N stages.
    /// </summary>
    public enum Stage
    {
        ZMaxDefault,
        Step1,
        ZMinDefault,
        Step2,
        Step3_B1,
        Step3_D2,
        Step3_L
    }
}

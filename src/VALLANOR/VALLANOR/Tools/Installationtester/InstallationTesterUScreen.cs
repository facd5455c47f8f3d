/*
 * Drives a tester screen from one enum stage. Assigning CurrentStage writes fixed texts and
 * visibilities to every exported label and panel except TestParamsPanel, so each stage is a
 * complete snapshot and does not build on the previous one. Each stage shows one of two layouts: a
 * phase-to-phase section with a rotation row, or a line/PE/neutral section. After writing, the
 * setter passes the labels to TweenHelper.FlashLabel. In _Ready the node registers itself with a
 * synchronizer but reports no properties of its own.
 */
using System;
using System.Collections.Generic;
using Godot;
using VALLANOR.VALLANOR.Scripts.Helper;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Tools.Installationtester;

public partial class InstallationTesterUScreen : Control, ISynchronizable
{
    /// <summary>
    /// These scene references must be assigned in the editor. The CurrentStage setter uses each of
    /// them except TestParamsPanel without null checks, so a missing one throws when a stage is
    /// set.
    /// </summary>
    [Export] private Control _u12u13u23Section;
    [Export] private Control _ulnUlpeUnpeSection;
    [Export] private Label _u12Label;
    [Export] private Label _u13Label;
    [Export] private Label _u23Label;
    [Export] private Label _ulnLabel;
    [Export] private Label _ulpeLabel;
    [Export] private Label _unpeLabel;
    [Export] private Label _rotationLabel;
    [Export] private Control _rotationSection;
    [Export] private Control _checkMark;
    [Export] private Label _diagramTypeLeftLabel;
    [Export] private Label _diagramTypeMiddleLabel;
    [Export] private Label _diagramTypeRightLabel;
    [Export] private Label _diagramValueLeftLabel;
    [Export] private Label _diagramValueMiddleLabel;
    [Export] private Label _diagramValueRightLabel;
    /// <summary>
    /// Public and never read inside this class.
    /// </summary>
    [Export] public Button TestParamsPanel;
    [Export] private Label _frekLabel;
    
    /// <summary>
    /// Backing field for CurrentStage; only the setter writes it.
    /// </summary>
    private UScreenStage _currentStage;
    /// <summary>
    /// The stage property carries the Synchronize attribute with false as its argument. It is not
    /// among the items that GetSynchronizableProperties returns.
    /// </summary>
    [Synchronize(false)]
    public UScreenStage CurrentStage
    {
        get => _currentStage;
        set
        {
            // The field is assigned before the switch, so a value outside the enum stays stored
            // even though the default branch then throws and no labels change.
            _currentStage = value;
            switch (_currentStage)
            {
                // Start layout: the line/PE/neutral section is shown, every reading is blank, and
                // the diagram is labelled L, PE, N with zeros. Procedure5_Step7_Connected uses the
                // same layout but fills the diagram values.
                case UScreenStage.Default:
                    _u12u13u23Section.Visible = false;
                    _ulnUlpeUnpeSection.Visible = true;
                    _u12Label.Text = "___";
                    _u13Label.Text = "___";
                    _u23Label.Text = "___";
                    _ulnLabel.Text = "___";
                    _ulpeLabel.Text = "___";
                    _unpeLabel.Text = "___";
                    _rotationLabel.Text = "___";
                    _rotationSection.Visible = false;
                    _checkMark.Visible = false;
                    _diagramTypeLeftLabel.Text = "L";
                    _diagramTypeMiddleLabel.Text = "PE";
                    _diagramTypeRightLabel.Text = "N";
                    _diagramValueLeftLabel.Text = "0";
                    _diagramValueMiddleLabel.Text = "0";
                    _diagramValueRightLabel.Text = "0";
                    _frekLabel.Text = "0";
                    break;
                // Switches to the phase-to-phase section and reveals the rotation row. The diagram
                // is relabelled L1, L3, L2 while all readings stay blank.
                case UScreenStage.Procedure7_SelectedPhaseOrderMode:
                    _u12u13u23Section.Visible = true;
                    _ulnUlpeUnpeSection.Visible = false;
                    _u12Label.Text = "___";
                    _u13Label.Text = "___";
                    _u23Label.Text = "___";
                    _ulnLabel.Text = "___";
                    _ulpeLabel.Text = "___";
                    _unpeLabel.Text = "___";
                    _rotationLabel.Text = "___";
                    _rotationSection.Visible = true;
                    _checkMark.Visible = false;
                    _diagramTypeLeftLabel.Text = "L1";
                    _diagramTypeMiddleLabel.Text = "L3";
                    _diagramTypeRightLabel.Text = "L2";
                    _diagramValueLeftLabel.Text = "0";
                    _diagramValueMiddleLabel.Text = "0";
                    _diagramValueRightLabel.Text = "0";
                    _frekLabel.Text = "0";
                    break;
                // Fills the three phase-to-phase readings and rotation 1.2.3. The diagram reuses
                // the same numbers in another order: left (L1) shows the U13 value 413, middle
                // (L3) the U12 value 414, right (L2) the U23 value 409.
                case UScreenStage.Procedure7_Step4:
                    _u12u13u23Section.Visible = true;
                    _ulnUlpeUnpeSection.Visible = false;
                    _u12Label.Text = "414";
                    _u13Label.Text = "413";
                    _u23Label.Text = "409";
                    _ulnLabel.Text = "___";
                    _ulpeLabel.Text = "___";
                    _unpeLabel.Text = "___";
                    _rotationLabel.Text = "1.2.3";
                    _rotationSection.Visible = true;
                    _checkMark.Visible = false;
                    _diagramTypeLeftLabel.Text = "L1";
                    _diagramTypeMiddleLabel.Text = "L3";
                    _diagramTypeRightLabel.Text = "L2";
                    _diagramValueLeftLabel.Text = "413";
                    _diagramValueMiddleLabel.Text = "414";
                    _diagramValueRightLabel.Text = "409";
                    _frekLabel.Text = "50.0";
                    break;
                // The diagram already shows 237/236/1 and the frequency label 50.0. The ULN, ULPE
                // and UNPE readings stay blank and the check mark stays hidden until the Measuring
                // stage.
                case UScreenStage.Procedure5_Step7_Connected:
                    _u12u13u23Section.Visible = false;
                    _ulnUlpeUnpeSection.Visible = true;
                    _u12Label.Text = "___";
                    _u13Label.Text = "___";
                    _u23Label.Text = "___";
                    _ulnLabel.Text = "___";
                    _ulpeLabel.Text = "___";
                    _unpeLabel.Text = "___";
                    _rotationLabel.Text = "___";
                    _rotationSection.Visible = false;
                    _checkMark.Visible = false;
                    _diagramTypeLeftLabel.Text = "L";
                    _diagramTypeMiddleLabel.Text = "PE";
                    _diagramTypeRightLabel.Text = "N";
                    _diagramValueLeftLabel.Text = "237";
                    _diagramValueMiddleLabel.Text = "236";
                    _diagramValueRightLabel.Text = "1";
                    _frekLabel.Text = "50.0";
                    break;
                // Fills ULN 237, ULPE 238 and UNPE 1 and shows the check mark. It also raises the
                // middle diagram value from 236 to 238 to match ULPE.
                case UScreenStage.Procedure5_Step7_Measuring:
                    _u12u13u23Section.Visible = false;
                    _ulnUlpeUnpeSection.Visible = true;
                    _u12Label.Text = "___";
                    _u13Label.Text = "___";
                    _u23Label.Text = "___";
                    _ulnLabel.Text = "237";
                    _ulpeLabel.Text = "238";
                    _unpeLabel.Text = "1";
                    _rotationLabel.Text = "___";
                    _rotationSection.Visible = false;
                    _checkMark.Visible = true;
                    _diagramTypeLeftLabel.Text = "L";
                    _diagramTypeMiddleLabel.Text = "PE";
                    _diagramTypeRightLabel.Text = "N";
                    _diagramValueLeftLabel.Text = "237";
                    _diagramValueMiddleLabel.Text = "238";
                    _diagramValueRightLabel.Text = "1";
                    _frekLabel.Text = "50.0";
                    break;
                // Same layout as Default, but the three readings show 0 instead of blanks and the
                // check mark is visible.
                case UScreenStage.NoVoltage:
                    _u12u13u23Section.Visible = false;
                    _ulnUlpeUnpeSection.Visible = true;
                    _u12Label.Text = "___";
                    _u13Label.Text = "___";
                    _u23Label.Text = "___";
                    _ulnLabel.Text = "0";
                    _ulpeLabel.Text = "0";
                    _unpeLabel.Text = "0";
                    _rotationLabel.Text = "___";
                    _rotationSection.Visible = false;
                    _checkMark.Visible = true;
                    _diagramTypeLeftLabel.Text = "L";
                    _diagramTypeMiddleLabel.Text = "PE";
                    _diagramTypeRightLabel.Text = "N";
                    _diagramValueLeftLabel.Text = "0";
                    _diagramValueMiddleLabel.Text = "0";
                    _diagramValueRightLabel.Text = "0";
                    _frekLabel.Text = "0";
                    break;
                // Reached only by integers cast to UScreenStage that match no member.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // Every label written above is flashed in black after its text is set, except
            // _frekLabel. The sections and the check mark are not passed in.
            TweenHelper.FlashLabel(_u12Label, Colors.Black);
            TweenHelper.FlashLabel(_u13Label, Colors.Black);
            TweenHelper.FlashLabel(_u23Label, Colors.Black);
            TweenHelper.FlashLabel(_rotationLabel, Colors.Black);
            TweenHelper.FlashLabel(_ulnLabel, Colors.Black);
            TweenHelper.FlashLabel(_ulpeLabel, Colors.Black);
            TweenHelper.FlashLabel(_unpeLabel, Colors.Black);
            TweenHelper.FlashLabel(_diagramTypeLeftLabel, Colors.Black);
            TweenHelper.FlashLabel(_diagramTypeMiddleLabel, Colors.Black);
            TweenHelper.FlashLabel(_diagramTypeRightLabel, Colors.Black);
            TweenHelper.FlashLabel(_diagramValueLeftLabel, Colors.Black);
            TweenHelper.FlashLabel(_diagramValueMiddleLabel, Colors.Black);
            TweenHelper.FlashLabel(_diagramValueRightLabel, Colors.Black);
                        
        }
    }
    
    public override void _Ready()
    {
        base._Ready();
        // base._Ready runs first, then the node hands itself to the CreateSynchronizer extension.
        this.CreateSynchronizer();
    }

    public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        // Returns an empty sequence, because yield break ends the iterator before producing any
        // item.
        yield break;
    }
    
    /// <summary>
    /// Declaration order fixes the underlying values 0 to 5. The setter has one case per member and
    /// throws for anything else.
    /// </summary>
    public enum UScreenStage
    {
        Default,
        Procedure7_SelectedPhaseOrderMode,
        Procedure7_Step4,
        Procedure5_Step7_Connected,
        Procedure5_Step7_Measuring,
        NoVoltage
    }
}

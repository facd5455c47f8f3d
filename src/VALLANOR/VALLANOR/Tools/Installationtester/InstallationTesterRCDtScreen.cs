/*
 * Drives the display of an installation tester screen. Each property marked [Synchronize] stores
 * its value and at once rewrites the matching label, and some also flash it. CurrentStage maps
 * each stage to a fixed pair of readout strings and a pattern of icon visibility, and flashes the
 * readouts except while recording. _Ready checks the exported nodes and then creates a
 * synchronizer for this object, passing the test parameters button's Disabled property as an extra
 * property. The setters write straight to exported nodes, so they must not run before those nodes
 * are assigned.
 */
using VALLANOR.VALLANOR.Scripts.Helper;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;
using System;
using System.Collections.Generic;

namespace VALLANOR.VALLANOR.Tools.Installationtester;

[GlobalClass]
public partial class InstallationTesterRCDtScreen : Control, ISynchronizable
{
	/// <summary>
	/// Every value here has its own branch in the CurrentStage setter: the idle and recording
	/// states, the P1 stages with their P1_Top counterparts, and the P9 series.
	/// </summary>
	public enum Stage
	{
		Initial, Recording,
		P1_6, P1_7, P1_8, P1_9, P1_10, P1_11,
		P9_Default, P9_1, P9_2, P9_3, P9_4, P9_5, P9_6,
		P1_Top_6, P1_Top_7, P1_Top_8, P1_Top_9, P1_Top_10, P1_Top_11,
	}
	public enum Test { LPE, Sequence }
	public enum TestType { AC, A }
	public enum Multiple { Half, One, Five }


	[Export] private Button _testParamsPanel;
	[Export] private Label _msLabel;
	[Export] private Label _vLabel;
	[Export] private Control _recordingIcon;
	[Export] private Control _playIcon;
	[Export] private Control _overloadIcon;
	[Export] private Control _waitingIcon;
	[Export] private Control _chackmark;
	[Export] private Label _typeLabel;
	[Export] private Label _ratedCurrentMultipleLabel;
	[Export] private Label _polarityAndPhaseLabel;
	[Export] private Label _testLabel;

	/// <summary>
	/// These are the backing fields for the properties below; writing them directly skips the label
	/// updates.
	/// </summary>
	private TestType _currentTestType;
	private Test _currentTest;
	private int _phaseAngle;
	private Stage _currentStage;

	[Synchronize]
	public Test CurrentTest
	{
		get => _currentTest;
		set
		{
			_currentTest = value;
			// The field is stored before this switch, so an undefined value, such as a cast
			// integer, stays in _currentTest even though the throw skips the label update.
			_testLabel.Text = _currentTest switch
			{
				Test.LPE => "L/PE",
				Test.Sequence => "∞",
				_ => throw new ArgumentOutOfRangeException()
			};
		}
	}

	[Synchronize]
    public TestType CurrentTestType
	{
		get => _currentTestType;
		set
		{
			_currentTestType = value;
			// ToString yields the enum member name, so the label reads "AC" or "A".
			_typeLabel.Text = _currentTestType.ToString();
			_typeLabel.FlashLabel(Colors.White);
		}
    }

	[Synchronize] 
	public Multiple RatedCurrentMultiple
	{
		get => _ratedCurrentMultiple;
		set
		{
			_ratedCurrentMultiple = value;
			// As with CurrentTest, the field is already set when an undefined value throws here.
			_ratedCurrentMultipleLabel.Text = value switch
			{
				Multiple.Half => "0.5",
				Multiple.One => "1",
				Multiple.Five => "5",
				_ => throw new ArgumentOutOfRangeException(nameof(RatedCurrentMultiple))
			};
			_ratedCurrentMultipleLabel.FlashLabel(Colors.White);
		}
    }

	[Synchronize]
    public int PhaseAngle
    {
        get => _phaseAngle;
        set
		{
            _phaseAngle = value;
            // The value has no range check. For example, 120 renders as "(+ / 120°)" and a
            // negative angle is shown as given.
            _polarityAndPhaseLabel.Text = ( $"(+ / {value}°)" );
            _polarityAndPhaseLabel.FlashLabel(Colors.White);
        }
    }
    
    [Synchronize]
    public Stage CurrentStage {
		get => _currentStage;
		set
		{
			_currentStage = value;
			// Every branch sets both readouts. The Initial, Recording and P9_Default branches show
			// underscore placeholders instead of values.
			switch (value)
			{
				case Stage.Initial:
					_msLabel.Text = "___";
					_vLabel.Text = "__";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = false;
					_overloadIcon.Visible = false;
					_waitingIcon.Visible = false;
					break;
				case Stage.Recording:
					_msLabel.Text = "___";
					_vLabel.Text = "__";
					_recordingIcon.Visible = true;
					_playIcon.Visible = false;
					_chackmark.Visible = false;
					_overloadIcon.Visible = false;
					_waitingIcon.Visible = true;
					break;
				// Every P1 and P1_Top stage shows the play icon and the checkmark and hides the
				// recording and waiting icons. Each pair, such as P1_6 and P1_Top_6, differs only
				// in its readout strings.
				case Stage.P1_6:
					_msLabel.Text = "17.2";
					_vLabel.Text = "0.1";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;
				case Stage.P1_Top_6:
					_msLabel.Text = "17.3";
					_vLabel.Text = "0.2";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;
				case Stage.P1_7:
					_msLabel.Text = "28.2";
					_vLabel.Text = "0.2";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;
				case Stage.P1_Top_7:
					_msLabel.Text = "28.1";
					_vLabel.Text = "0.1";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;
				case Stage.P1_8:
					_msLabel.Text = "16.2";
					_vLabel.Text = "0.0";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;	
				case Stage.P1_Top_8:
					_msLabel.Text = "16.4";
					_vLabel.Text = "0.3";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;
				// The 9 stages show ">300" and, unlike the other P1 stages, hide the overload
				// icon.
				case Stage.P1_9:
					_msLabel.Text = ">300";
					_vLabel.Text = "0.1";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = false;
					_waitingIcon.Visible = false;
					break;
				case Stage.P1_Top_9:
					_msLabel.Text = ">300";
					_vLabel.Text = "0.0";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = false;
					_waitingIcon.Visible = false;
					break;
				case Stage.P1_10:
					_msLabel.Text = "17.4";
					_vLabel.Text = "0.1";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;
				case Stage.P1_Top_10:
					_msLabel.Text = "17.3";
					_vLabel.Text = "0.2";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;
				case Stage.P1_11:
					_msLabel.Text = "10.3";
					_vLabel.Text = "0.3";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;
				case Stage.P1_Top_11:
					_msLabel.Text = "10.4";
					_vLabel.Text = "0.2";
					_recordingIcon.Visible = false;
					_playIcon.Visible = true;
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					_waitingIcon.Visible = false;
					break;
				// The P9 branches set only the readouts, the checkmark and the overload icon. The
				// recording, play and waiting icons keep whatever the previous stage left.
				case Stage.P9_Default:
					_msLabel.Text = "___";
					_vLabel.Text = "__";
					_chackmark.Visible = false;
					_overloadIcon.Visible = false;
					break;
				case Stage.P9_1:
					_msLabel.Text = "159.8";
					_vLabel.Text = "1.0";
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					break;
				case Stage.P9_2:
					_msLabel.Text = "163.7";
					_vLabel.Text = "0.7";
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					break;
				case Stage.P9_3:
					_msLabel.Text = "24.8";
					_vLabel.Text = "?";
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					break;
				case Stage.P9_4:
					_msLabel.Text = ">300";
					_vLabel.Text = "?";
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					break;
				case Stage.P9_5:
					_msLabel.Text = "87.1";
					_vLabel.Text = "?";
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					break;
				case Stage.P9_6:
					_msLabel.Text = "85.1";
					_vLabel.Text = "?";
					_chackmark.Visible = true;
					_overloadIcon.Visible = true;
					break;
			}

			// This check reads the field assigned at the top of the setter. Only Recording skips
			// the flash; every other stage, including Initial and P9_Default, flashes both
			// readouts black.
			if (_currentStage == Stage.Recording)
				return;
			
			_msLabel.FlashLabel(Colors.Black);
			_vLabel.FlashLabel(Colors.Black);
		}
	}
    
    /// <summary>
    /// These expose the button and the waiting icon read-only to outside code; the fields
    /// themselves stay private.
    /// </summary>
    public Button TestParamsPanel => _testParamsPanel;
    
    public Control WaitingIcon => _waitingIcon;

    /// <summary>
    /// The initializer writes the field directly and the setter does not run, so the multiple label
    /// keeps its scene text until RatedCurrentMultiple is first assigned.
    /// </summary>
    private Multiple _ratedCurrentMultiple = Multiple.One;

    public override void _Ready()
    {
	    AssertionExceptionCustom.AssertNotNull(this, _testParamsPanel);
	    AssertionExceptionCustom.AssertNotNull(this, _msLabel);
	    AssertionExceptionCustom.AssertNotNull(this, _vLabel);
	    AssertionExceptionCustom.AssertNotNull(this, _chackmark);
	    AssertionExceptionCustom.AssertNotNull(this, _typeLabel);
	    AssertionExceptionCustom.AssertNotNull(this, _ratedCurrentMultipleLabel);
	    AssertionExceptionCustom.AssertNotNull(this, _polarityAndPhaseLabel);
	    // The synchronizer is created only after the asserts, so the button passed in
	    // GetSynchronizableProperties has already been checked for null.
	    SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
    }
    
    /// <summary>
    /// This is an iterator, so it returns a non-null sequence despite the nullable signature. It
    /// yields exactly one entry, for the button's Disabled property with false.
    /// </summary>
    public IEnumerable<SynchronizableProperty>? GetSynchronizableProperties()
    {
	    yield return new SynchronizableProperty(BaseButton.PropertyName.Disabled, false, _testParamsPanel);
	}
}

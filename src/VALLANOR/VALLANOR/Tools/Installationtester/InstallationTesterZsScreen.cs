/*
 * A Godot control that shows six readout labels, which the CurrentStage property switches between
 * placeholder underscores and one set of hard-coded values for Step8. Each assignment to
 * CurrentStage rewrites every label and then passes each one to TweenHelper.FlashLabel, so all six
 * labels must be wired in the scene before the first set. _Ready creates the synchronizer and
 * asserts the button and the two texture rects. The class lists no synchronizable properties of
 * its own, because GetSynchronizableProperties yields nothing.
 */
using System;
using System.Collections.Generic;
using Godot;
using VALLANOR.VALLANOR.Scripts.Helper;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Tools.Installationtester;

public partial class InstallationTesterZsScreen : Control, ISynchronizable
{
	#region Export Variables

	[Export]
	public Button StartTestButton;
	
	[Export]
	public TextureRect PlayRect;
	
	[Export]
	public TextureRect RecordRect;
	
	[Export]
	public Control OverloadIcon;
	
	[Export]
	public Control WaitingIcon;
	
	[Export]
	public Control CheckmarkIcon;

	[Export]
	private Label _zLabel;
	
	[Export]
	private Label _ipscLabel;
	
	[Export]
	private Label _ulpeLabel;
	
	[Export]
	private Label _ucLabel;
	
	[Export]
	private Label _rLabel;
	
	[Export]
	private Label _xlLabel;

	#endregion
	
	#region Enums
	public enum ZsScreenStage
	{
		Default,
		Step8
	}
	#endregion

	#region Public Properties

	private ZsScreenStage _currentStage;
	[Synchronize(false)]
	public ZsScreenStage CurrentStage
	{
		get => _currentStage;
		set
		{
			// The backing field is stored before the switch, so an undefined enum value stays in
			// the field even though the setter then throws ArgumentOutOfRangeException.
			_currentStage = value;
			switch (_currentStage)
			{
				case ZsScreenStage.Default:
					_zLabel.Text = "___";
					_ipscLabel.Text = "___";
					_ulpeLabel.Text = "___";
					_ucLabel.Text = "___";
					_rLabel.Text = "___";
					_xlLabel.Text = "___";
					break;
				case ZsScreenStage.Step8:
					_zLabel.Text = "28.2";
					_ipscLabel.Text = "8.14";
					_ulpeLabel.Text = "238";
					_ucLabel.Text = "1.3";
					_rLabel.Text = "28.2";
					_xlLabel.Text = "0.19";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			TweenHelper.FlashLabel(_zLabel, Colors.Black, 1.0f);
			TweenHelper.FlashLabel(_ipscLabel, Colors.Black, 1.0f);
			TweenHelper.FlashLabel(_ulpeLabel, Colors.Black, 1.0f);
			TweenHelper.FlashLabel(_ucLabel, Colors.Black, 1.0f);
			TweenHelper.FlashLabel(_rLabel, Colors.Black, 1.0f);
			TweenHelper.FlashLabel(_xlLabel, Colors.Black, 1.0f);
		}
	}

	#endregion

	#region Public Methods

	public override void _Ready()
	{
		base._Ready();
		this.CreateSynchronizer();
		
		// Only these three exports are checked here; the six labels written by CurrentStage and
		// the three icon controls are not asserted.
		AssertionExceptionCustom.AssertNotNull(this, StartTestButton);
		AssertionExceptionCustom.AssertNotNull(this, PlayRect);
		AssertionExceptionCustom.AssertNotNull(this, RecordRect);
	}

	#endregion

	#region ISynchronizable implementation

	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield break;
	}
	#endregion ISynchronizable implementation
}

/*
 * A Godot control that drives a diagram and readout labels through three stages set by
 * CurrentStage. Default shows the default diagram with underscore placeholders and zeros.
 * Preparing swaps to the preparing diagram, blanks every label and shows the waiting icon.
 * Measuring returns to the default diagram with fixed readings and the checkmark. Every set ends
 * by passing the five labels, but not the icons or diagrams, to TweenHelper.FlashLabel with black
 * and 1.0. The waiting icon is exposed read-only through WaitingIcon, and the screen lists no
 * synchronizable properties.
 */
using Godot;
using System;
using System.Collections.Generic;
using Syvelio.Synchronisation;
using VALLANOR.VALLANOR.Scripts.Helper;

namespace VALLANOR.VALLANOR.Tools.Installationtester.Screens;

/// <summary>
/// An Installationtester screen
/// </summary>
[GlobalClass]
public partial class InstallationTesterRIsoScreen : Control, ISynchronizable
{
	#region Enums
	public enum ScreenStage
	{
		Default,
		Preparing,
		Measuring
	};
	#endregion Enums

	#region Exports
	[Export]
	private Control _diagramDefault;
	[Export]
	private Control _diagramPreparing;
	[Export]
	private Label _rIsoLabel;
	[Export]
	private Label _umLabel;
	[Export]
	private Label _diagramValueLeftLabel;
	[Export]
	private Label _diagramValueRightLabel;
	[Export]
	private Label _diagramValueBottomLabel;
	[Export]
	private Control _checkmarkIcon;
	[Export]
	private Control _waitingIcon;
	#endregion Exports
	
	#region Public Properties
	private ScreenStage _currentStage;
	[Synchronize(false)]
	public ScreenStage CurrentStage
	{
		get => _currentStage;
		set
		{
			// The value is stored before the switch, so a value outside the three defined stages
			// stays in the field although the setter throws.
			_currentStage = value;
			switch (_currentStage)
			{
				case ScreenStage.Default:
					_diagramDefault.Show();
					_diagramPreparing.Hide();
					_rIsoLabel.Text = "___";
					_umLabel.Text = "___";
					_diagramValueLeftLabel.Text = "0";
					_diagramValueRightLabel.Text = "0";
					_diagramValueBottomLabel.Text = "0";
					_checkmarkIcon.Hide();
					_waitingIcon.Hide();
					break;
				case ScreenStage.Preparing:
					_diagramDefault.Hide();
					_diagramPreparing.Show();
					_rIsoLabel.Text = "";
					_umLabel.Text = "";
					_diagramValueLeftLabel.Text = "";
					_diagramValueRightLabel.Text = "";
					_diagramValueBottomLabel.Text = "";
					_checkmarkIcon.Hide();
					_waitingIcon.Show();
					break;
				case ScreenStage.Measuring:
					_diagramDefault.Show();
					_diagramPreparing.Hide();
					_rIsoLabel.Text = ">999";
					_umLabel.Text = "525";
					_diagramValueLeftLabel.Text = "0";
					_diagramValueRightLabel.Text = "0";
					_diagramValueBottomLabel.Text = "0";
					_checkmarkIcon.Show();
					_waitingIcon.Hide();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			TweenHelper.FlashLabel(_rIsoLabel, Colors.Black, 1.0f);
			TweenHelper.FlashLabel(_umLabel, Colors.Black, 1.0f);
			TweenHelper.FlashLabel(_diagramValueLeftLabel, Colors.Black, 1.0f);
			TweenHelper.FlashLabel(_diagramValueRightLabel, Colors.Black, 1.0f);
			TweenHelper.FlashLabel(_diagramValueBottomLabel, Colors.Black, 1.0f);
		}
	}

	/// <summary>
	/// Gives read-only access to the exported waiting icon; setting CurrentStage still shows or
	/// hides that same control.
	/// </summary>
	public Control WaitingIcon
	{
		get => _waitingIcon;
	}
	#endregion Public Properties

	public override void _Ready()
	{
		base._Ready();
		this.CreateSynchronizer();
	}

	#region ISynchronizable implementation

	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield break;
	}
	#endregion ISynchronizable implementation
}

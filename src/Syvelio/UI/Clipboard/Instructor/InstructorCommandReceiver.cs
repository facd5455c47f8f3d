/*
 * Reacts to instructor commands on the local client. A summon shows a countdown dialog, and the
 * player is teleported on accept or when the timer runs out. A mute turns the microphone off and
 * shows a notice. _Ready subscribes both handlers. TeleportIfAgreed creates a child Timer and
 * stores the body text, _Process rewrites the countdown while both are set, and CleanDialog frees
 * the timer and clears both fields. Each summon outcome is reported back to the dispatcher with
 * whether it was cancelled.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Lobby;
using Syvelio.Player.Common;
using TordaTix;

namespace Syvelio.UI.Clipboard.Instructor;

public partial class InstructorCommandReceiver : Node
{
	[Export] private bool _isPC;
	[Export] private DialogManager _dialogManager;

	private Timer _autoSummonTimer;
	private string _autoSummonBodyText;
	
	private IInstructorService _instructorService;
	private IAppEventService _appEventService;
	private ILocalPlayerService _localPlayerService;
	private IMicrophoneService _microphoneService;
	
	public override void _Ready()
	{
		_instructorService = AppServiceLocator.Get<IInstructorService>();
		_appEventService = AppServiceLocator.Get<IAppEventService>();
		_localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();
		_microphoneService = AppServiceLocator.Get<IMicrophoneService>();

		_instructorService.SummonReceived += InstructorServiceOnSummonReceived;
		_instructorService.MuteReceived += InstructorServiceOnMuteReceived;
	}

	public override void _Process(double delta)
	{
		// Both fields are set only while a summon dialog is open, so this refresh stops once
		// CleanDialog clears them.
		if (_autoSummonTimer == null || _autoSummonBodyText == null)
			return;
		
		// The "{0}" placeholder gets the whole seconds left, truncated, so 7.8 seconds shows as 7.
		_dialogManager.CurrentDialog().SetText(null, _autoSummonBodyText.Replace("{0}", ((int)_autoSummonTimer.TimeLeft).ToString()));
	}

	private void InstructorServiceOnSummonReceived(int summonedPlayer, StringName roomName, StringName mapAreaName)
	{
		TeleportIfAgreed(summonedPlayer, roomName, mapAreaName);
	}

	private void TeleportIfAgreed(int summonedPlayer, StringName roomName, StringName mapAreaName)
	{
		var header = TranslationServer.Translate("INSTRUCTOR_SUMMON_ALL_HEADER");
		_autoSummonBodyText = TranslationServer.Translate("INSTRUCTOR_SUMMON_ALL_MESSAGE");

		// On PC this node claims the visible-mouse request so the cursor can reach the dialog
		// buttons; CleanDialog releases it only if this node still holds it.
		if (_isPC)
			_localPlayerService.CurrentMouseModeVisibleRequest = this;
		
		// Autostart begins the countdown once AddChild puts the timer in the tree.
		_autoSummonTimer = new Timer() { WaitTime = _instructorService.AutoSummonTimerInSeconds(), Autostart = true};
		// Expiry counts as acceptance: teleport and report not cancelled.
		_autoSummonTimer.Timeout += () =>
		{
			_dialogManager.HideDialog();
			_appEventService.TeleportToSpawnPointGroup((string)roomName, mapAreaName);
			CleanDialog();
			
			_instructorService.ReportSummonDoneToDispatcher(summonedPlayer, false);
		};
		
		AddChild(_autoSummonTimer);

		// The first callback accepts and teleports; the second declines and reports the summon as
		// cancelled.
		_dialogManager.ShowDialog((string)header, _autoSummonBodyText.Replace("{0}", ((int)_autoSummonTimer.TimeLeft).ToString()),
			() =>
			{
				_dialogManager.HideDialog();
				_appEventService.TeleportToSpawnPointGroup((string)roomName, mapAreaName);
				CleanDialog();
			
				_instructorService.ReportSummonDoneToDispatcher(summonedPlayer, false);
			},
			() =>
			{
				_dialogManager.HideDialog();
				CleanDialog();

				_instructorService.ReportSummonDoneToDispatcher(summonedPlayer, true);
			}, false);
		
	}

	private void CleanDialog()

	{
		// Expects _autoSummonTimer to be set, as it is while a summon dialog is pending.
		RemoveChild(_autoSummonTimer);
		_autoSummonTimer.QueueFree();
		
		_autoSummonBodyText = null;
		_autoSummonTimer = null;
		
		if (_localPlayerService.CurrentMouseModeVisibleRequest == this)
			_localPlayerService.CurrentMouseModeVisibleRequest = null;
	}
	
	private void InstructorServiceOnMuteReceived()
	{
		var header = TranslationServer.Translate("INSTRUCTOR_MUTE_ALL_HEADER");
		var body = TranslationServer.Translate("INSTRUCTOR_MUTE_ALL_MESSAGE");

		// The microphone is switched off before the notice appears; the dialog only offers a close
		// action.
		_microphoneService.ToggleMicrophone(false);
		
		_dialogManager.ShowDialog((string)header, (string)body,
			() => { _dialogManager.HideDialog(); }, null, true);
	}
}

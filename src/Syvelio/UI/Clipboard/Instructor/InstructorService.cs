/*
 * Passes instructor commands between senders and receivers by raising a matching event for each
 * call, doing nothing when no handler is subscribed. Requests, received commands and summon
 * completion reports each have their own method and event, so the sending side and the UI share
 * only this object.
 */
using System;
using Godot;

namespace Syvelio.UI.Clipboard.Instructor;

public class InstructorService : IInstructorService
{
	public event Action<int> SummonAllRequested;
	public event Action<int, StringName, StringName> SummonReceived;
	public event Action<int, bool> SummonDoneToDispatcher;
	public event Action<int, bool> SummonDoneToRequester;
	public event Action MuteAllRequested;
	public event Action MuteReceived;
	/// <summary>
	/// Countdown length for the summon dialog, returned by AutoSummonTimerInSeconds.
	/// </summary>
	private readonly int _autoSummonTimerInSeconds = 10;
	public void RequestSummonAll(int requester)
	{
		SummonAllRequested?.Invoke(requester);
	}

	public void ReceiveSummon(int summonedPlayer, StringName roomName, StringName mapAreaName)
	{
		SummonReceived?.Invoke(summonedPlayer, roomName, mapAreaName);
	}

	/// <summary>
	/// isCancelled is true when the summoned player declined rather than accepted or timed out.
	/// </summary>
	public void ReportSummonDoneToDispatcher(int summonedPlayer, bool isCancelled)
	{
		SummonDoneToDispatcher?.Invoke(summonedPlayer, isCancelled);
	}

	public void ReportSummonDoneToRequester(int summonedPlayer, bool isCancelled)
	{
		SummonDoneToRequester?.Invoke(summonedPlayer, isCancelled);
	}

	public void RequestMuteAll()
	{
		MuteAllRequested?.Invoke();
	}

	public void ReceiveMute()
	{
		MuteReceived?.Invoke();
	}

	public int AutoSummonTimerInSeconds()
	{
		return _autoSummonTimerInSeconds;
	}
}

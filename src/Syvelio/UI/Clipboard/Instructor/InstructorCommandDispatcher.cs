/*
 * Relays instructor commands from the instructor service across the network through Godot RPCs. A
 * summon-all request goes to the server (peer 1). The server records every other cross-room
 * session player as awaited and sends each one the requester's room and map area. Each summoned
 * peer hands that to the service, and when the service signals completion, the peer reports back
 * to the requester and to the server, which removes the player from its waiting list. Mute-all is
 * broadcast, and each receiving peer other than the sender passes it to the service. _Ready
 * subscribes to the service events and _ExitTree unsubscribes them.
 */
using System.Linq;
using Godot;
using Godot.Collections;
using Syvelio.CrossRoom;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.UI.Clipboard.Instructor;

public partial class InstructorCommandDispatcher : Node
{
	
	private IInstructorService _instructorService;
	private ICrossRoomFeaturesService _crossRoomFeaturesService;

	
	/// <summary>
	/// Peers the server still awaits a completion report from; while any current session player is
	/// listed, a new summon-all is refused.
	/// </summary>
	private Array<int> _awaitingSummonedPlayers = new();
	/// <summary>
	/// On a summoned peer this is whom to report completion to; on the server it holds the last
	/// accepted summon-all requester.
	/// </summary>
	private int _currentSummonRequester;
    public override void _Ready()
    {
        _instructorService = AppServiceLocator.Get<IInstructorService>();
	    _crossRoomFeaturesService = AppServiceLocator.Get<ICrossRoomFeaturesService>();

        _instructorService.SummonAllRequested += InstructorServiceOnSummonAllRequested;
	    _instructorService.SummonDoneToDispatcher += InstructorServiceOnSummonDone;
        _instructorService.MuteAllRequested += InstructorServiceOnMuteAllRequested;
    }

    public override void _ExitTree()
    {
	    _instructorService.SummonAllRequested -= InstructorServiceOnSummonAllRequested;
	    _instructorService.SummonDoneToDispatcher -= InstructorServiceOnSummonDone;
	    _instructorService.MuteAllRequested -= InstructorServiceOnMuteAllRequested;
    }

    private void InstructorServiceOnSummonAllRequested(int requester)
    {
	    // CallLocal on the target lets this reach the handler even when the requester is itself
	    // the server.
	    RpcId(1, MethodName.RequestSummonAll, requester);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void RequestSummonAll(int requester)
    {
	    if (!IsMultiplayerAuthority()) return;

	    var crossRoomSession = _crossRoomFeaturesService.GetCurrentSessionOrNull();
	    
	    if(crossRoomSession != null)
	    {
		    var players = crossRoomSession.Players;
		    
		    
		    // A refusal is reported as player -1 with isCancelled true, so the requester learns of
		    // it and no awaited entry is removed.
		    if (players.Any(player => _awaitingSummonedPlayers.Contains(player.PeerId)))
		    {
			    RpcId(requester, MethodName.ReportSummonDone, -1, true);
			    return;
		    }
		    var instructor = players.FirstOrDefault(p=>p.PeerId == requester);

		    // Without the requester's room and map area there is no destination, for example when
		    // the requester is not in the session, so nothing is sent.
		    if (instructor?.RoomName == null || instructor.MapAreaName == null)
		    {
			    return;
		    }
	    
		    _currentSummonRequester = requester;
		    // Entries from an earlier summon are dropped so that only this round's players are
		    // awaited.
		    _awaitingSummonedPlayers.Clear();
		    
		    foreach (var player in players)
		    {
			    if (player.PeerId != requester)
			    {
				    _awaitingSummonedPlayers.Add(player.PeerId);
				    RpcId(player.PeerId, MethodName.RequestSummon, player.PeerId, requester, instructor.RoomName, instructor.MapAreaName);
			    }
		    }
	    }
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void RequestSummon(int peerId, int requester, StringName roomName, StringName mapAreaName)
    {
	    _currentSummonRequester = requester;
	    _instructorService.ReceiveSummon(peerId, roomName, mapAreaName);
    }

    private void InstructorServiceOnSummonDone(int summonedPlayer, bool isCancelled)
    {
	    if (_currentSummonRequester > -1)
	    {
		    RpcId(_currentSummonRequester, MethodName.ReportSummonDone, summonedPlayer, isCancelled);
		    // The server keeps the list of players it still waits for.
		    if (_currentSummonRequester != 1)
		    {
			    RpcId(1, MethodName.ReportSummonDone, summonedPlayer, isCancelled);
		    }
	    }
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void ReportSummonDone(int summonedPlayer, bool isCancelled)
    {
	    _instructorService.ReportSummonDoneToRequester(summonedPlayer, isCancelled);
	    // A value of -1 only marks a refused summon and names no player to remove.
	    if (summonedPlayer != -1)
	    {
		    _awaitingSummonedPlayers.Remove(summonedPlayer);
	    }
    }

    private void InstructorServiceOnMuteAllRequested()
    {
	    Rpc(MethodName.RequestMuteAll);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void RequestMuteAll()
    {
	    var currentSession = _crossRoomFeaturesService.GetCurrentSessionOrNull();
	    if (currentSession != null)
	    {
		    var sceneMultiplayer = currentSession.SceneMultiplayer;

		    var currentPeerId = sceneMultiplayer.MultiplayerPeer.GetUniqueId();

		    // The sender's id is compared with this peer's id in the session's SceneMultiplayer,
		    // so the instructor who issued the mute is not muted.
		    if (Multiplayer.GetRemoteSenderId() != currentPeerId)
		    {
			    _instructorService.ReceiveMute();
		    }
	    }
    }
}

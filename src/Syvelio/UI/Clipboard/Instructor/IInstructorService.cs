using System;
using Godot;

namespace Syvelio.UI.Clipboard.Instructor;

public interface IInstructorService
{
    /// <summary>
    /// Using this event will signal the dispatcher to summon all players in the room.
    /// </summary>
    event Action<int> SummonAllRequested;

    /// <summary>
    /// This event will be triggered on the client that session dispatcher's summon all players.
    /// param1: The peer id of dispatcher.
    /// param2: The name of the room that the summoned player will be transported to.
    /// param3: In optional fields it contains certain area name within mentioned room.
    /// </summary>
    event Action<int, StringName, StringName> SummonReceived;

    /// <summary>
    /// When the animation is changed from auto summon to confirm or cancel, the dispatcher will receive this event, and it will use it to transport player.
    /// param1: The peer id of summoned player.
    /// param2: It represents whether the player cancelled the auto summoning animation or not.
    /// </summary>
    event Action<int, bool> SummonDoneToDispatcher;

    /// <summary>
    /// After triggering the "summon() in the InstructionTab.cs, the summoned player will take action according to the parameters passed.
    /// param1: The peer id of summoned player.
    /// param2: It represents whether the dispatcher cancelled the event or not.
    /// </summary>
    event Action<int, bool> SummonDoneToRequester;

    /// <summary>
    /// Using this event will signal the dispatcher will mute all players in the room.
    /// </summary>
    event Action MuteAllRequested;

    /// <summary>
    /// When the dispatcher triggers the <see cref="RequestMuteAll"/>, the player will mute his microphone by using this event.
    /// </summary>
    event Action MuteReceived;

    /// <summary>
    /// requester is the peer id of the player asking for the summon.
    /// </summary>
    void RequestSummonAll(int requester);

    /// <summary>
    /// mapAreaName may be empty when there is no specific area in the room.
    /// </summary>
    void ReceiveSummon(int summonedPlayer, StringName roomName, StringName mapAreaName);

    /// <summary>
    /// Sent by the summoned player. isCancelled is true when the player cancelled the auto-summon.
    /// </summary>
    void ReportSummonDoneToDispatcher(int summonedPlayer, bool isCancelled);

    /// <summary>
    /// isCancelled here means the dispatcher cancelled.
    /// </summary>
    void ReportSummonDoneToRequester(int summonedPlayer, bool isCancelled);

    void RequestMuteAll();

    void ReceiveMute();

    /// <summary>
    /// The countdown length in seconds before a summon goes ahead automatically.
    /// </summary>
    int AutoSummonTimerInSeconds();
}

/*
 * Checks MicrophoneService over a fake voice service that records its calls and raises voice
 * events on demand. It covers the microphone toggle and its event, and which room id is joined for
 * each session mode. It also covers when voice capture starts and stops, and how room and stream
 * events are relayed and answered. ParseState is checked on its own.
 */
using System;
using System.Collections.Generic;
using Syvelio.Foundation;
using TordaTix;
using Xunit;

namespace Syvelio.Tests.TordaTix;

public class TordaTixTests
{
    /// <summary>Records the calls the microphone service makes; no voice plugin behind it.</summary>
    private class FakeTordaTixService : ITordaTixService
    {
        public readonly List<string> Calls = new();
        public event EventHandler<VoiceRoomJoinedArgs>? OnVoiceRoomJoined;
        public event EventHandler? OnVoiceRoomLeft;
        public event EventHandler<VoiceStreamAddedArgs>? OnVoiceStreamAdded;
        public event EventHandler<VoiceStreamRemovedArgs>? OnVoiceStreamRemoved;
        public bool IsRunning { get; set; }
        public bool HasRoom => CurrentRoomId != "";
        public string CurrentRoomId { get; set; } = "";
        public bool IsConnected => OwnPeerId.HasValue;
        public long? OwnPeerId { get; set; }
        public bool StartRunning(OdinVoiceConfig config) => IsRunning = true;
        public void StopRunning() => IsRunning = false;
        public bool JoinRoom(string roomId, string userId) { Calls.Add($"join {roomId} as {userId}"); CurrentRoomId = roomId; return true; }
        public void LeaveRoom() { Calls.Add("leave"); CurrentRoomId = ""; }
        public bool StartVoiceCapture() { Calls.Add("capture"); return true; }
        public void StopVoiceCapture() => Calls.Add("stop capture");

        public void RoomJoined(long peer) { OwnPeerId = peer; OnVoiceRoomJoined?.Invoke(this, new VoiceRoomJoinedArgs(peer)); }
        public void RoomLeft() { OwnPeerId = null; OnVoiceRoomLeft?.Invoke(this, EventArgs.Empty); }
        public void StreamAdded(long peer) => OnVoiceStreamAdded?.Invoke(this, new VoiceStreamAddedArgs(peer, null!));
        public void StreamRemoved(long peer) => OnVoiceStreamRemoved?.Invoke(this, new VoiceStreamRemovedArgs(peer));
    }

    /// <summary>
    /// Local player info with the id and session mode that MicrophoneService uses to pick the user
    /// and room to join.
    /// </summary>
    private static LocalPlayerInfoService PlayerIn(SessionMode mode)
    {
        var info = new LocalPlayerInfoService(null!);
        info.SetId("player-1");
        info.SetSessionMode(mode);
        return info;
    }

    [Fact]
    public void ParseStateMapsThePluginsExactLowercaseNamesAndAllElseToUnknown()
    {
        Assert.Equal(OdinVoiceTypes.ConnectionState.Connected, OdinVoiceTypes.ParseState("connected"));
        Assert.Equal(OdinVoiceTypes.ConnectionState.Connecting, OdinVoiceTypes.ParseState("connecting"));
        Assert.Equal(OdinVoiceTypes.ConnectionState.Disconnected, OdinVoiceTypes.ParseState("disconnected"));
        // Only the exact lowercase names match, so "Connected" and "" give Unknown. Unknown is
        // also the enum's default value.
        Assert.Equal(OdinVoiceTypes.ConnectionState.Unknown, OdinVoiceTypes.ParseState("Connected"));
        Assert.Equal(OdinVoiceTypes.ConnectionState.Unknown, OdinVoiceTypes.ParseState(""));
        Assert.Equal(OdinVoiceTypes.ConnectionState.Unknown, default(OdinVoiceTypes.ConnectionState));
    }

    [Fact]
    public void ToggleFlipsOrSetsTheMicrophoneAndReportsTheNewState()
    {
        var voice = new FakeTordaTixService();
        var microphone = new MicrophoneService(voice, PlayerIn(SessionMode.None));
        var reported = new List<bool>();
        microphone.OnMicrophoneToggle += reported.Add;

        // The microphone starts enabled. With no argument a toggle flips it, and with an argument
        // it sets it. Each toggle returns the new state and raises OnMicrophoneToggle, even from
        // false to false. With no room joined, no voice calls are made.
        Assert.True(microphone.IsMicrophoneEnabled);
        Assert.False(microphone.ToggleMicrophone());
        Assert.False(microphone.ToggleMicrophone(false));
        Assert.True(microphone.ToggleMicrophone());

        Assert.Equal(new[] { false, false, true }, reported);
        Assert.True(microphone.IsMicrophoneEnabled);
        Assert.Empty(voice.Calls);
    }

    [Fact]
    public void JoinsTheOnlineRoomIdAsThePlayerAndMutingInTheRoomStopsTheCapture()
    {
        var voice = new FakeTordaTixService { IsRunning = true };
        // For an online session the room joined is its third value, "room-42".
        var online = SessionMode.Online("container", "cross", "room-42", "Lab", "en", "Title", "code", null!, null!);
        var microphone = new MicrophoneService(voice, PlayerIn(online));

        // Joining with the microphone on joins the room as the player and starts capture. Muting
        // then stops capture, and unmuting starts it again.
        Assert.True(microphone.JoinVoiceChat());
        microphone.ToggleMicrophone(false);
        microphone.ToggleMicrophone(true);
        microphone.LeaveVoiceChat();
        // Leaving stops capture and then leaves the room. The second leave records nothing, as no
        // room is held.
        microphone.LeaveVoiceChat();

        Assert.Equal(new[] { "join room-42 as player-1", "capture", "stop capture", "capture", "stop capture", "leave" },
            voice.Calls);
    }

    [Fact]
    public void OtherSessionsJoinByRoomNameAndAMutedMicrophoneJoinsWithoutCapture()
    {
        var direct = new FakeTordaTixService { IsRunning = true };
        // A direct session joins the room named in it, "Lab".
        new MicrophoneService(direct, PlayerIn(SessionMode.Direct("Lab", null))).JoinVoiceChat();
        var none = new FakeTordaTixService { IsRunning = true };
        var muted = new MicrophoneService(none, PlayerIn(SessionMode.None));
        muted.ToggleMicrophone(false);
        // With SessionMode.None the room is "Default". The microphone was muted first, so no
        // capture starts.
        muted.JoinVoiceChat();

        Assert.Equal(new[] { "join Lab as player-1", "capture" }, direct.Calls);
        Assert.Equal(new[] { "join Default as player-1" }, none.Calls);
    }

    [Fact]
    public void RelaysVoiceEventsAndAnswersOwnPeerAndStreamsFromThem()
    {
        var voice = new FakeTordaTixService { IsRunning = true };
        var microphone = new MicrophoneService(voice, PlayerIn(SessionMode.None));
        var events = new List<string>();
        microphone.OnVoiceChatJoined += (_, a) => events.Add("joined " + a.PeerId);
        microphone.OnRemoteVoiceStreamAdded += (_, a) => events.Add("added " + a.PeerId);
        microphone.OnRemoteVoiceStreamRemoved += (_, a) => events.Add("removed " + a.PeerId);

        Assert.False(microphone.TryGetOwnVoicePeer(out _));
        voice.RoomJoined(3);
        voice.StreamAdded(7);
        voice.StreamAdded(8);
        // The own peer is the id from the joined event, 3.
        Assert.True(microphone.TryGetOwnVoicePeer(out var own));
        Assert.Equal(3, own);
        Assert.True(microphone.TryGetStreamForVoicePeer(7, out _));
        voice.StreamRemoved(7);
        // Removing a stream drops only that peer. RoomLeft then clears the remaining stream and
        // the own peer without raising a removal for peer 8.
        Assert.False(microphone.TryGetStreamForVoicePeer(7, out _));
        Assert.True(microphone.TryGetStreamForVoicePeer(8, out _));
        voice.RoomLeft();
        Assert.False(microphone.TryGetStreamForVoicePeer(8, out _));
        Assert.False(microphone.TryGetOwnVoicePeer(out _));

        Assert.Equal(new[] { "joined 3", "added 7", "added 8", "removed 7" }, events);
    }
}

/*
 * Turns the signals of a native Godot voice object into typed C# events. The constructor connects
 * every signal at once. Each signal goes to a private handler that forwards its arguments to the
 * matching event, and only the connection-state string is converted, into an enum. Each handler
 * null-checks its event, so a signal with no subscriber is simply dropped. Disconnect undoes the
 * connections and is the only teardown; the wrapper calls it before its native object is disposed.
 */
using Godot;

namespace TordaTix;

public class OdinVoiceEvents
{
    /// <summary>
    /// Each name must match a signal the native object declares, or connecting to it fails.
    /// </summary>
    private static readonly StringName SignalNameConnectionStateChanged = "connection_state_changed";
    private static readonly StringName SignalNameRoomJoined = "room_joined";
    private static readonly StringName SignalNameRoomLeft = "room_left";
    private static readonly StringName SignalNamePeerJoined = "peer_joined";
    private static readonly StringName SignalNamePeerLeft = "peer_left";
    private static readonly StringName SignalNamePeerUserDataChanged = "peer_user_data_changed";
    private static readonly StringName SignalNameMediaAdded = "media_added";
    private static readonly StringName SignalNameMediaRemoved = "media_removed";
    private static readonly StringName SignalNameMediaActiveStateChanged = "media_active_state_changed";
    private static readonly StringName SignalNameMessageReceived = "message_received";

    /// <summary>
    /// The native object whose signals are bridged; this class never disposes it.
    /// </summary>
    private readonly GodotObject _instance;

    public OdinVoiceEvents(GodotObject instance)
    {
        _instance = instance;
        // Connecting in the constructor makes the events live as soon as the bridge exists, before
        // any runtime start.
        Connect();
    }

    public event ConnectionStateChangedEventHandler? ConnectionStateChanged;

    public event RoomJoinedEventHandler? RoomJoined;

    public event RoomLeftEventHandler? RoomLeft;

    public event PeerJoinedEventHandler? PeerJoined;

    public event PeerLeftEventHandler? PeerLeft;

    public event PeerUserDataChangedEventHandler? PeerUserDataChanged;

    public event MediaAddedEventHandler? MediaAdded;

    public event MediaRemovedEventHandler? MediaRemoved;

    public event MediaActiveStateChangedEventHandler? MediaActiveStateChanged;

    public event MessageReceivedEventHandler? MessageReceived;

    private void Connect()
    {
        // The generic arguments of each Callable.From must match the arguments the signal is
        // emitted with, in type and count.
        _instance.Connect(SignalNameConnectionStateChanged, Callable.From<string>(OnConnectionStateChanged));
        _instance.Connect(SignalNameRoomJoined, Callable.From<long>(OnRoomJoined));
        _instance.Connect(SignalNameRoomLeft, Callable.From(OnRoomLeft));
        _instance.Connect(SignalNamePeerJoined, Callable.From<long>(OnPeerJoined));
        _instance.Connect(SignalNamePeerLeft, Callable.From<long>(OnPeerLeft));
        _instance.Connect(SignalNamePeerUserDataChanged, Callable.From<long>(OnPeerUserDataChanged));
        _instance.Connect(SignalNameMediaAdded, Callable.From<long, ulong>(OnMediaAdded));
        _instance.Connect(SignalNameMediaRemoved, Callable.From<long, ulong>(OnMediaRemoved));
        _instance.Connect(SignalNameMediaActiveStateChanged, Callable.From<long, ulong, bool>(OnMediaActiveStateChanged));
        // The message payload arrives as a byte array and is passed on unchanged.
        _instance.Connect(SignalNameMessageReceived, Callable.From<long, byte[]>(OnMessageReceived));
    }

    public void Disconnect()
    {
        // If the native object has already been freed there is nothing to disconnect, and calling
        // into it would fail, so return early.
        if (!GodotObject.IsInstanceValid(_instance))
            return;

        // Each disconnect mirrors a connect above with the same signal and handler; keep the two
        // lists in step when adding a signal.
        _instance.Disconnect(SignalNameConnectionStateChanged, Callable.From<string>(OnConnectionStateChanged));
        _instance.Disconnect(SignalNameRoomJoined, Callable.From<long>(OnRoomJoined));
        _instance.Disconnect(SignalNameRoomLeft, Callable.From(OnRoomLeft));
        _instance.Disconnect(SignalNamePeerJoined, Callable.From<long>(OnPeerJoined));
        _instance.Disconnect(SignalNamePeerLeft, Callable.From<long>(OnPeerLeft));
        _instance.Disconnect(SignalNamePeerUserDataChanged, Callable.From<long>(OnPeerUserDataChanged));
        _instance.Disconnect(SignalNameMediaAdded, Callable.From<long, ulong>(OnMediaAdded));
        _instance.Disconnect(SignalNameMediaRemoved, Callable.From<long, ulong>(OnMediaRemoved));
        _instance.Disconnect(SignalNameMediaActiveStateChanged, Callable.From<long, ulong, bool>(OnMediaActiveStateChanged));
        _instance.Disconnect(SignalNameMessageReceived, Callable.From<long, byte[]>(OnMessageReceived));
    }

    private void OnConnectionStateChanged(string state)
    {
        // Unrecognised state strings become ConnectionState.Unknown instead of throwing; for
        // example "connected" maps to Connected.
        ConnectionStateChanged?.Invoke(OdinVoiceTypes.ParseState(state));
    }

    private void OnRoomJoined(long peerId)
    {
        // The service takes this id as its own peer id.
        RoomJoined?.Invoke(peerId);
    }

    private void OnRoomLeft()
    {
        RoomLeft?.Invoke();
    }

    private void OnPeerJoined(long peerId)
    {
        PeerJoined?.Invoke(peerId);
    }

    private void OnPeerLeft(long peerId)
    {
        PeerLeft?.Invoke(peerId);
    }

    private void OnPeerUserDataChanged(long peerId)
    {
        PeerUserDataChanged?.Invoke(peerId);
    }

    /// <summary>
    /// Media ids are ulong while peer ids are long, matching the Callable types used in Connect.
    /// </summary>
    private void OnMediaAdded(long peerId, ulong mediaId)
    {
        MediaAdded?.Invoke(peerId, mediaId);
    }

    private void OnMediaRemoved(long peerId, ulong mediaId)
    {
        MediaRemoved?.Invoke(peerId, mediaId);
    }

    private void OnMediaActiveStateChanged(long peerId, ulong mediaId, bool active)
    {
        MediaActiveStateChanged?.Invoke(peerId, mediaId, active);
    }

    private void OnMessageReceived(long peerId, byte[] message)
    {
        MessageReceived?.Invoke(peerId, message);
    }

    /// <summary>
    /// Delegate signatures mirror the Callable argument types in Connect, except that the state
    /// string arrives already parsed.
    /// </summary>
    public delegate void ConnectionStateChangedEventHandler(OdinVoiceTypes.ConnectionState state);

    public delegate void RoomJoinedEventHandler(long peerId);

    public delegate void RoomLeftEventHandler();

    public delegate void PeerJoinedEventHandler(long peerId);

    public delegate void PeerLeftEventHandler(long peerId);

    public delegate void PeerUserDataChangedEventHandler(long peerId);

    public delegate void MediaAddedEventHandler(long peerId, ulong mediaId);

    public delegate void MediaRemovedEventHandler(long peerId, ulong mediaId);

    public delegate void MediaActiveStateChangedEventHandler(long peerId, ulong mediaId, bool active);

    public delegate void MessageReceivedEventHandler(long peerId, byte[] message);
}

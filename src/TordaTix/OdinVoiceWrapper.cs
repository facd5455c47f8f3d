/*
 * Wraps a native Godot voice class, created by name through ClassDB, behind typed C# members.
 * Every property and method is a dynamic Call by method name whose Variant result is converted to
 * a C# type, so a misspelled method name only surfaces at run time. The wrapper also owns the
 * event bridge for the same native object. The service sets the configuration properties before
 * calling StartRuntime.
 */
using System;
using Godot;

namespace TordaTix;

public class OdinVoiceWrapper : IDisposable
{
    private const string ClassNameOdinVoice = "OdinVoice";

    private static readonly StringName MethodNameGetAccessKey = "get_access_key";
    private static readonly StringName MethodNameSetAccessKey = "set_access_key";
    private static readonly StringName MethodNameGetServerUrl = "get_server_url";
    private static readonly StringName MethodNameSetServerUrl = "set_server_url";
    private static readonly StringName MethodNameGetSampleRate = "get_sample_rate";
    private static readonly StringName MethodNameSetSampleRate = "set_sample_rate";
    private static readonly StringName MethodNameStartRuntime = "start_odin_runtime";
    private static readonly StringName MethodNameStopRuntime = "stop_odin_runtime";
    private static readonly StringName MethodNameGenerateRoomToken = "generate_room_token";
    private static readonly StringName MethodNameJoinRoom = "join_room";
    private static readonly StringName MethodNameLeaveRoom = "leave_room";
    private static readonly StringName MethodNameStartVoiceCapture = "start_voice_capture";
    private static readonly StringName MethodNameProcessVoiceCapture = "process_voice_capture";
    private static readonly StringName MethodNameStopVoiceCapture = "stop_voice_capture";
    private static readonly StringName MethodNameGetVoiceStreamForPeer = "get_voice_stream_for_peer";

    private readonly GodotObject _instance;

    private readonly OdinVoiceEvents _events;

    public OdinVoiceEvents Events => _events;

    public OdinVoiceWrapper()
    {
        // Instantiate returns a Variant; for an unregistered class it converts to null and the
        // constructor throws.
        _instance = ClassDB.Instantiate(ClassNameOdinVoice).AsGodotObject();
        if (_instance == null)
        {
            throw new InvalidOperationException(
                "Failed to instantiate Odin Voice node. Ensure the plugin is properly loaded");
        }

        // The event bridge is created only after the instance exists, so its signals stay
        // connected for the instance's whole life.
        _events = new OdinVoiceEvents(_instance);
    }

    public string AccessKey
    {
        get => _instance.Call(MethodNameGetAccessKey).AsString();
        // Setters pass the value straight to the native object; getters read back whatever that
        // object stores.
        set => _instance.Call(MethodNameSetAccessKey, value);
    }

    public string ServerUrl
    {
        get => _instance.Call(MethodNameGetServerUrl).AsString();
        set => _instance.Call(MethodNameSetServerUrl, value);
    }

    public int SampleRate
    {
        get => _instance.Call(MethodNameGetSampleRate).AsInt32();
        // The service fills this from AudioServer.GetMixRate, cast to int.
        set => _instance.Call(MethodNameSetSampleRate, value);
    }

    public bool StartRuntime()
    {
        return _instance.Call(MethodNameStartRuntime).AsBool();
    }

    public void StopRuntime()
    {
        _instance.Call(MethodNameStopRuntime);
    }

    public string GenerateRoomToken(string roomId, string userId)
    {
        return _instance.Call(MethodNameGenerateRoomToken, roomId, userId).AsString();
    }

    public bool JoinRoom(string roomToken)
    {
        return _instance.Call(MethodNameJoinRoom, roomToken).AsBool();
    }

    public void LeaveRoom()
    {
        _instance.Call(MethodNameLeaveRoom);
    }

    public bool StartVoiceCapture()
    {
        return _instance.Call(MethodNameStartVoiceCapture).AsBool();
    }

    public void ProcessVoiceCapture()
    {
        _instance.Call(MethodNameProcessVoiceCapture);
    }

    public void StopVoiceCapture()
    {
        _instance.Call(MethodNameStopVoiceCapture);
    }

    public bool TryGetVoiceStreamForPeer(long peerId, out AudioStream? stream)
    {
        // Any result that is not an object, such as nil, means no stream for that peer.
        var result = _instance.Call(MethodNameGetVoiceStreamForPeer, peerId);

        if (result.VariantType != Variant.Type.Object)
        {
            stream = null;
        }
        else
        {
            stream = result.As<AudioStream>();
        }

        // True only when a non-null AudioStream came back; the service also checks the stream for
        // null.
        return stream != null;
    }

    public void Dispose()
    {
        // Teardown order: stop capture, detach the signals, stop the runtime, and dispose the
        // instance last, since every earlier step calls into it.
        StopVoiceCapture();
        _events.Disconnect();
        StopRuntime();

        _instance.Dispose();
    }
}

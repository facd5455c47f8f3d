/*
 * Runs a version handshake during Godot's multiplayer authentication. The client sends a UTF-8
 * token built from the app name and version, and the server compares it byte for byte with its
 * own. On a match the server completes authentication; otherwise it replies with a fixed marker,
 * which the client's callback detects and rejects.
 */
using System.Linq;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Observability;

namespace Syvelio.Multiplayer;

public static class CompatibilityCheckUtils
{
    /// <summary>
    /// Fixed reply the server sends on a mismatch; the client compares incoming auth data against
    /// these exact bytes.
    /// </summary>
    private static readonly byte[] IncompatibleMessage = "incompatible:v1"u8.ToArray();

    public static void HandlePeerAuthenticating(string context, SceneMultiplayer multiplayer, IPlatformInfo platformInfo, long id)
    {
        if (!multiplayer.IsServer())
        {
            Log.Write($"({context}) Initiating compatibility check (id={id}, self={multiplayer.GetUniqueId()})", LogLevel.Info);
            multiplayer.SendAuth((int)id, GetCompatibilityCheckData(platformInfo));
            // The client marks its own side complete at once, but the connection only finishes
            // after the server also calls CompleteAuth on a successful check.
            multiplayer.CompleteAuth((int)id);
        }
    }

    public static bool HandleAuthCallback(string context, SceneMultiplayer multiplayer, IPlatformInfo platformInfo, int id, Variant data)
    {
        return multiplayer.IsServer()
            ? HandleAuthCallbackServer(context, multiplayer, platformInfo, id, data)
            : HandleAuthCallbackClient(context, data);
    }

    private static bool HandleAuthCallbackClient(string context, Variant data)
    {
        // Any payload other than the exact marker is accepted, so the client never checks the
        // server's version itself.
        if (!data.AsByteArray().SequenceEqual(IncompatibleMessage))
        {
            return true;
        }

        Log.Write($"({context}) Compatibility check with server failed. Disconnecting.", LogLevel.Debug);
        return false;
    }

    private static bool HandleAuthCallbackServer(string context, SceneMultiplayer multiplayer, IPlatformInfo platformInfo, int id, Variant data)
    {
        Log.Write($"({context}) Checking compatibility with {id}. (self={multiplayer.GetUniqueId()})", LogLevel.Info);

        if (data.AsByteArray().SequenceEqual(GetCompatibilityCheckData(platformInfo)))
        {
            Log.Write($"({context}) Compatibility check with {id} succeeded. Completing.", LogLevel.Info);
            multiplayer.CompleteAuth(id);
        }
        else
        {
            Log.Write($"({context}) Compatibility check with {id} failed. Sending \"incompatible\" message to it.", LogLevel.Info);
            multiplayer.SendAuth(id, IncompatibleMessage);
        }

        // Returns true on both paths, because a mismatch is reported to the client through the
        // marker and not through this result.
        return true;
    }

    private static byte[] GetCompatibilityCheckData(IPlatformInfo platformInfo)
    {
        var applicationName = platformInfo.AppName;
        var applicationVersion = platformInfo.AppVersion;
        // For example, AppName "Demo" and AppVersion "1.2" give "compat:v1,Demo,1.2", and both
        // peers must produce identical bytes to pass.
        return System.Text.Encoding.UTF8.GetBytes($"compat:v1,{applicationName},{applicationVersion}");
    }
}

/*
 * Maps the runtime's connection-state strings to an enum; matching is exact and case-sensitive,
 * and any other string, including an empty one, gives Unknown.
 */
namespace TordaTix;

public static class OdinVoiceTypes
{
    public static ConnectionState ParseState(string value)
    {
        return value switch
        {
            "connected" => ConnectionState.Connected,
            "connecting" => ConnectionState.Connecting,
            "disconnected" => ConnectionState.Disconnected,
            _ => ConnectionState.Unknown
        };
    }

    public enum ConnectionState
    {
        Unknown,
        Connected,
        Connecting,
        Disconnected
    }
}

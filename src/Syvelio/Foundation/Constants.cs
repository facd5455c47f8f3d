namespace Syvelio.Foundation;

/// <summary>
/// Values used across the whole app.
/// </summary>
public static class Constants {
    /// <summary>
    /// Stricter limit than the server side limit for a single session/room instance - see designated server
    /// constants.
    /// </summary>
    public const int MaxPlayersPerSession = 10;
}

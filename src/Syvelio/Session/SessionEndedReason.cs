using System;
using Godot;

namespace Syvelio.Session;

/// <summary>
/// Reason an online / multiplayer session ended.
/// </summary>
public abstract record SessionEndedReason
{
    /// <summary>
    /// The session has ended deliberately by <see cref="MultiplayerManager"/>.
    /// </summary>
    public abstract record Deliberately : SessionEndedReason
    {
        /// <summary>
        /// Going back to main lobby: Either host decided to go back to the lobby or a player has left.
        /// </summary>
        public sealed record GoingToLobby : Deliberately;
        /// <summary>
        /// Host has changed the room while this client was connected.
        /// </summary>
        /// <param name="RoomName">Name of the room host has just moved to</param>
        /// <param name="DesiredSpawnPointGroup">
        /// Group of the spawn point we will try to spawn at.<br/>
        /// If not exists, will try to spawn at default spawn point.
        /// </param>
        public sealed record ChangingToRoom(string RoomName, StringName DesiredSpawnPointGroup) : Deliberately;
    }
    /// <summary>
    /// The session didn't end deliberately. There was some kind of unexpected error.
    /// </summary>
    public abstract record Error : SessionEndedReason
    {
        /// <summary>
        /// An unknown error has happened that cant fit in any other error type.
        /// </summary>
        /// <param name="Exception">The exception that caused the error if it exists</param>
        /// <remarks>
        /// This error type is an ultimate _<see langword="catch"/>-all_ type.
        /// It should be used to pack up any unhandled exception from any place that lead to a session crash.
        /// </remarks>
        public sealed record Unknown(Exception Exception) : Error;

        /// <summary>
        /// Displays a message that states game version does not match with the server version.
        /// </summary>
        public sealed record IncompatibleWithServer : Error
        {
            /// <summary>
            /// Version mismatch is reported apart from generic errors so the player knows updating,
            /// not retrying, is needed.
            /// </summary>
            public override (string Title, string Message) ToErrorTitleAndMessage(Node context) => (
                context.Tr("INCOMPATIBLE_SESSION"),
                context.Tr("SESSION_ENDED_INCOMPATIBLE_SERVER")
            );
        }

        /// <summary>
        /// Displays a message that states game will return to the main menu.<br/>
        /// </summary>
        public sealed record DisconnectedUnexpectedly : Error
        {
            /// <summary>
            /// Used when an established connection to the game server drops, as opposed to never
            /// connecting.
            /// </summary>
            public override (string Title, string Message) ToErrorTitleAndMessage(Node context) => (
                context.Tr("SESSION_ENDED_DISCONNECTED"),
                context.Tr("SESSION_ENDED_CONNECTION_LOST_GAME_SERVER")
            );
        }

        /// <summary>
        /// Displays a message that the game could not connect to the server, and that the server may be down.<br/>
        /// </summary>
        public sealed record FailedToConnectToServer : Error
        {
            /// <summary>
            /// Used when no connection could be made at all; the message suggests the server may be
            /// down.
            /// </summary>
            public override (string Title, string Message) ToErrorTitleAndMessage(Node context) => (
                context.Tr("FAILED_TO_CONNECT_SERVER"),
                context.Tr("SESSION_ENDED_SERVER_DOWN")
            );
        }

        /// <summary>
        /// Displays a message that state an attempt to start a multiplayer connection failed.
        /// </summary>
        public sealed record FailedToInitializeMultiplayer : Error
        {
            /// <summary>
            /// Uses the generic ERROR title since the failure happens before any session exists to
            /// describe.
            /// </summary>
            public override (string Title, string Message) ToErrorTitleAndMessage(Node context) => (
                context.Tr("ERROR"),
                context.Tr("FAILED_INITIALIZATION_MULTIPLAYER_CONNECTION")
            );
        }

        /// <summary>
        /// Returns a pair with a title and an error message that the UI should display to the player.
        /// </summary>
        public virtual (string Title, string Message) ToErrorTitleAndMessage(Node context) => (
            context.Tr("ERROR"),
            context.Tr("SESSION_ENDED_UNKNOWN_REASON")
        );
    }
}

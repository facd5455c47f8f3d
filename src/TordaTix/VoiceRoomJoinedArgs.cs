/*
 * Event data for a joined voice room, carrying the peer id given at construction.
 */
using System;

namespace TordaTix
{
    public class VoiceRoomJoinedArgs : EventArgs
    {
        public VoiceRoomJoinedArgs(long peerId)
        {
            PeerId = peerId;
        }

        public long PeerId { get; }
    }
}

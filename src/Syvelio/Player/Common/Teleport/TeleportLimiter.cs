using Godot;

namespace Syvelio.Player.Common.Teleport
{
    public class TeleportLimiter: ITeleportConstraint
    {
        public float LimitDistance;
        public Node3D PlayerPosition;
        public TeleportResolverData Apply(TeleportResolverData teleportData)
        {
            if (PlayerPosition != null)
            {
                // LimitDistance is a radius, compared squared; the node's local Position is used
                // rather than its global one.
                if (teleportData.TargetPoint.DistanceSquaredTo(PlayerPosition.Position) > LimitDistance * LimitDistance)
                {
                    teleportData.IsValid = false;
                }
            }
            return teleportData;
        }

    }
}

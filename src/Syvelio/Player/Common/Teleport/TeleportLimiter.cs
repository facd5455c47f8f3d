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
                // Compares a squared distance to LimitDistance, so a limit of 25 allows about 5
                // units, and uses the node's local Position rather than its global one.
                if (teleportData.TargetPoint.DistanceSquaredTo(PlayerPosition.Position) > LimitDistance) 
                {
                    teleportData.IsValid = false;
                }
            }
            return teleportData;
        }

    }
}

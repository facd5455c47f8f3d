using Godot;

namespace VALLANOR.VALLANOR.Tools.Probes
{
    public static class ProbeHelper
    {
        /// <summary>
        /// Resolves the probe's TargetPoint as a socket path.
        /// </summary>
        public static bool TryGetSocket(this Node node, Probe probe, out ProbeSocket probeSocket)
        {
            return TryGetSocket(node, probe.TargetPoint, out probeSocket);
        }

        public static bool TryGetSocket(this Node node, NodePath socketPath, out ProbeSocket socket)
        {
            // Paths are resolved from the scene root, so they must be absolute or relative to the
            // root, not to this node.
            socket = node.GetTree().Root.GetNodeOrNull<ProbeSocket>(socketPath);
            // False when nothing exists at the path, the node is not a ProbeSocket, or it has been
            // freed.
            return GodotObject.IsInstanceValid(socket);
        }

        public static bool TryGetProbe(this Node node, NodePath probePath, out Probe probe)
        {
            probe = node.GetTree().Root.GetNodeOrNull<Probe>(probePath);
            return GodotObject.IsInstanceValid(probe);
        }
    }
}

using Godot;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// The channel on which every probe's socket accepts it: the first channel of the first probe
        /// that all the others share. -1 when there are no probes, a probe has no accepting channel
        /// (null or empty: not socketed, or no condition of its socket fits), or none is shared.
        /// </summary>
        public static int FindCommonChannel(IEnumerable<IReadOnlyCollection<int>?> channelsPerProbe)
        {
            var probes = channelsPerProbe.ToList();
            if (probes.Count == 0 || probes.Any(channels => channels == null || channels.Count == 0))
            {
                return -1;
            }

            foreach (int channel in probes[0]!)
            {
                if (probes.All(channels => channels!.Contains(channel)))
                {
                    return channel;
                }
            }

            return -1;
        }
    }
}

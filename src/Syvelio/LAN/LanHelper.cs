/*
 * Narrows the machine's network interfaces to those that hold a usable IPv4 address, which are the
 * places to join the discovery multicast group.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Godot.Collections;

namespace Syvelio.LAN;

public static class LanHelper
{
    public const int GamePort = 5555;
    public const int CrossRoomPort = 5556;
    
    /// <summary>
    /// Picks the first interface with a usable IPv4 address (not loopback/APIPA/0.x).
    /// Returns "" if none found (let os choose or all interfaces).
    /// </summary>
    public static string PickMulticastInterfaceName()
    {
	    return GetUsableMulticastInterfaceNames().FirstOrDefault() ?? "";
    }

    public static IEnumerable<string> GetUsableMulticastInterfaceNames()
    {
	    var list = IP.GetLocalInterfaces();
	    // Entries that lack a name or an addresses array are skipped.
	    foreach (Dictionary dict in list)
	    {
		    if (!dict.TryGetValue("addresses", out var addressesVar))
			    continue;
		    if (addressesVar.VariantType != Variant.Type.Array)
			    continue;
		    if (!dict.ContainsKey("name"))
			    continue;

		    var addresses = (Godot.Collections.Array)addressesVar;

		    foreach (var a in addresses)
		    {
			    var ip = (string)a;

			    // Only dotted four-part strings count, so an IPv6 address such as fe80::1 splits
			    // into one part and is skipped.
			    var comps = ip.Split('.');
			    if (comps.Length != 4)
				    continue;

			    if (ip.StartsWith("127.") || ip.StartsWith("169.254."))
				    continue;
			    if (ip.StartsWith("0."))
				    continue;

			    yield return dict["name"].ToString();
			    break;
		    }
	    }
    }
}

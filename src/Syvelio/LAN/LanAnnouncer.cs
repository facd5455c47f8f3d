/*
 * Broadcasts this host's session over LAN multicast so scanners can list it. Initialize stores the
 * title, scenario path and start time, and _Ready binds a sending socket, joins the group and
 * starts a one-second timer. Each tick serializes a DiscoveryPayload to UTF-8 JSON and sends it to
 * the service's multicast address and discovery port.
 */
using System;
using System.Text;
using System.Text.Json;
using Godot;
using Godot.Collections;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Player.Common;

namespace Syvelio.LAN;

public partial class LanAnnouncer : Node
{
    private string _sessionTitle = "";
    private string _scenarioPath = "";
    private PacketPeerUdp _udp = new();
    
    private ILanService _lanService;
    private IRemotePlayerService _remotePlayerService;
    private DateTime _createdAt;

    /// <summary>
    /// Call this before the first timer tick, or announcements carry empty strings and a default
    /// timestamp.
    /// </summary>
    public void Initialize(string sessionTitle, string scenarioPath)
    {
        _sessionTitle = sessionTitle;
        _scenarioPath = scenarioPath;
        _createdAt = DateTime.UtcNow;
    }

    public override void _Ready()
    {
        _lanService = AppServiceLocator.Get<ILanService>();
        _remotePlayerService = AppServiceLocator.Get<IRemotePlayerService>();
        
        // bind ephemeral port for sending
        var bind = _udp.Bind(0, "0.0.0.0", 65536);

        if (bind != Error.Ok)
        {
            // Non-fatal, but announcements won't go out
            Log.Write($"HostAnnouncer: Bind failed: {bind}", LogLevel.Warning);
        }

        // Joins on the first usable interface from LanHelper, or passes an empty name when none
        // qualify.
        _udp.JoinMulticastGroup(_lanService.GetMulticastAddress(), LanHelper.PickMulticastInterfaceName());

        SetProcess(true);
        
        // Autostart starts the timer once AddChild puts it in the tree, and each Timeout then
        // sends one packet.
        var timer = new Timer
        {
            WaitTime = 1d,
            Autostart = true
        };

        timer.Timeout += OnTimerTimeout;
        AddChild(timer);
    }

    private void OnTimerTimeout()
    {
	    var payload = new DiscoveryPayload
	    {
		    SessionTitle = _sessionTitle,
		    ScenarioPath = _scenarioPath,
		    CreatedAt = _createdAt,
		    PlayerCount = _remotePlayerService.Players.Count
	    };

	    var json = JsonSerializer.Serialize(payload);
	    var bytes = Encoding.UTF8.GetBytes(json);
	    
	    // The destination is read again from the service on every tick.
	    _udp.SetDestAddress(_lanService.GetMulticastAddress(), _lanService.GetDiscoveryPort());
	    _udp.PutPacket(bytes);
    }
    
}

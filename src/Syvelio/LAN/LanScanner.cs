/*
 * Listens for host announcements while the LAN selector is visible and keeps the service's
 * seen-server table current. Visibility events turn processing on or off. The first processed
 * frame binds the discovery port and joins the multicast group, and every later frame drains
 * packets into the table and prunes stale entries. Hiding the selector closes the socket, so the
 * next show binds again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;

namespace Syvelio.LAN;

public partial class LanScanner : Node
{
	private const int PruneAfterMs = 4000;

	private PacketPeerUdp _udp = new();
	
	private ILanService _lanService;
	
	private bool _isInitialized = false;

	public override void _Ready()
	{
		_lanService = AppServiceLocator.Get<ILanService>();
		_lanService.OnLanSelectorVisibilityChanged += OnLanSelectorVisibilityChanged;
		// Nothing listens until the selector is first shown.
		SetProcess(false);
	}

	public override void _ExitTree()
	{
		_lanService.OnLanSelectorVisibilityChanged -= OnLanSelectorVisibilityChanged;
		_udp.Close();
	}

	private void OnLanSelectorVisibilityChanged(bool visible)
	{
		SetProcess(visible);
		if (!visible)
		{
			_udp.Close();
			// Clearing the flag makes the next visible frame bind the closed socket again.
			_isInitialized = false;
		}
	}

	public override void _Process(double delta)
	{
		if (!_isInitialized)
		{
			_isInitialized = true;
			// bind for incoming multicast
			var bind = _udp.Bind(_lanService.GetDiscoveryPort(),
				"0.0.0.0",
				65536);
	
			if (bind != Error.Ok)
			{
				Log.Write($"LanScanner: Bind failed: {bind}", LogLevel.Warning);
			}

			var multicastUp = false;
			// Joins on every usable interface, and a single success is enough.
			foreach (var iface in LanHelper.GetUsableMulticastInterfaceNames())
			{
				if (_udp.JoinMulticastGroup(
					    _lanService.GetMulticastAddress(), iface) == Error.Ok)
					multicastUp = true;
			}

			if (!multicastUp)
			{
				Log.Write("LanScanner: could not join multicast group on any interface", LogLevel.Warning);
			}
		}
		while (_udp.GetAvailablePacketCount() > 0)
		{
			var data = _udp.GetPacket();
			var json = Encoding.UTF8.GetString(data);

			DiscoveryPayload payload = null;
			
			try
			{
				payload = JsonSerializer.Deserialize<DiscoveryPayload>(json);
			}
			catch (Exception e)
			{
				Log.Write("LanScanner: bad JSON: " + e.Message, LogLevel.Warning);
			}

			// Drops packets that fail to decode and payloads that have no scenario path.
			if (payload?.ScenarioPath == null)
				continue;
			
			var senderIp = _udp.GetPacketIP();
			// Entries are keyed by sender and announced port, so repeated announcements from one
			// host overwrite its entry and refresh LastMs.
			var key = $"{senderIp}:{payload.Port}";

			_lanService.SetSeenLanServer(key, new SeenLanServer
			{
				Data = payload,
				LastMs = Time.GetTicksMsec(),
				SenderIp = senderIp
			});
		}

		PruneOld();
	}
	
	private void PruneOld()
	{
		var now = Time.GetTicksMsec();
		var toRemove = new List<string>();

		foreach (var kvp in _lanService.GetSeenLanServers())
		{
			// With one-second announcements, a host drops out after about four missed packets
			// (4000 ms).
			if (now - kvp.Value.LastMs > PruneAfterMs)
				toRemove.Add(kvp.Key);
		}

		foreach (var key in toRemove)
			_lanService.GetSeenLanServers().Remove(key);
	}
	
}

/*
 * Adapts the PlayFab game server SDK to the app's server service interface: it starts the SDK,
 * signals readiness, looks up ports and build settings, and keeps PlayFab's connected-player list
 * current. Two sets track regular and cross-room peers separately, and every add or remove resends
 * the full combined list.
 */
using System.Collections.Generic;
using System.Linq;
using Syvelio.Cloud.Models;
using Syvelio.Settings.App;
using Microsoft.Playfab.Gaming.GSDK.CSharp;

namespace Syvelio.Multiplayer.PlayFab;

public class PlayFabGameServerSdkService : IGameServerSdkService
{
    private readonly ICloudSettings _cloudSettings;

    /// <summary>
    /// These are peer ids per category, and a HashSet makes a repeated add, or the removal of an
    /// unknown id, a no-op before the list is resent.
    /// </summary>
    private readonly HashSet<int> _playersReportedToPlayFab;
    private readonly HashSet<int> _crossRoomPlayersReportedToPlayFab;

    public PlayFabGameServerSdkService(ICloudSettings cloudSettings)
    {
        _cloudSettings = cloudSettings;
        _playersReportedToPlayFab = new HashSet<int>();
        _crossRoomPlayersReportedToPlayFab = new HashSet<int>();
    }

    public void Start()
    {
        GameserverSDK.Start(false);
    }

    public bool Ready()
    {
        return GameserverSDK.ReadyForPlayers();
    }

    public bool Shutdown()
    {
        return true;
    }

    public int GetServerPort(string portName)
    {
        // First throws InvalidOperationException if no configured port has the given name.
        return GameserverSDK.GetGameServerConnectionInfo()
            .GamePortsConfiguration
            .First(port => port.Name == portName)
            .ServerListeningPort;
    }

    public HostingConfiguration GetHostingConfiguration()
    {
        return new PlayFabHostingConfiguration
        {
            BuildId = _cloudSettings.PlayFabBuildId
        };
    }

    public void OnPlayerAdded(int peerId)
    {
        _playersReportedToPlayFab.Add(peerId);
        ReportConnectedPlayersToPlayFab();
    }

    public void OnPlayerRemoved(int peerId)
    {
        _playersReportedToPlayFab.Remove(peerId);
        ReportConnectedPlayersToPlayFab();
    }

    public void OnCrossRoomPlayerAdded(int peerId)
    {
        _crossRoomPlayersReportedToPlayFab.Add(peerId);
        ReportConnectedPlayersToPlayFab();
    }

    public void OnCrossRoomPlayerRemoved(int peerId)
    {
        _crossRoomPlayersReportedToPlayFab.Remove(peerId);
        ReportConnectedPlayersToPlayFab();
    }

    private void ReportConnectedPlayersToPlayFab()
    {
        static ConnectedPlayer ToConnectedPeer(int id)
        {
            return new ConnectedPlayer(id.ToString());
        }

        // The whole current set is sent each time, not just the change, and an id present in both
        // sets appears twice because Concat does not merge them.
        GameserverSDK.UpdateConnectedPlayers(
            _playersReportedToPlayFab
                .Concat(_crossRoomPlayersReportedToPlayFab)
                .Select(ToConnectedPeer)
                .ToList()
        );
    }
}

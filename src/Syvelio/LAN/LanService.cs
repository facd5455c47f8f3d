/*
 * Holds the LAN discovery state that the scanner and the lobby share. The multicast address and
 * discovery port come from platform settings. Seen servers are kept in a table keyed by sender and
 * port, and the service raises the selector-visibility event to its listeners. The lobby turns
 * that table into workspace card view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvelio.Lobby.ViewModels;
using Syvelio.Settings.App;

namespace Syvelio.LAN;

public class LanService : ILanService
{
    private IPlatformSettings platformSettings;
    private readonly Dictionary<string, SeenLanServer> _seenLanServers;
    
    public LanService(IPlatformSettings platformSettings)
    {
        this.platformSettings = platformSettings;
        _seenLanServers = new Dictionary<string, SeenLanServer>();
    }
    
    Dictionary<string, SeenLanServer> ILanService.GetSeenLanServers()
    {
        // Returns the live dictionary, so the scanner's pruning edits this table directly.
        return _seenLanServers;
    }

    public string GetMulticastAddress()
    {
        return platformSettings.MulticastAddress;
    }

    public int GetDiscoveryPort()
    {
        return platformSettings.DiscoveryPort;
    }

    public void OnLanSelectorVisibilityChange(bool isVisible)
    {
        OnLanSelectorVisibilityChanged?.Invoke(isVisible);
    }

    public event Action<bool> OnLanSelectorVisibilityChanged;

    public List<LanWorkspaceCardViewModel> GetLanWorkspaceCardsData()
    {
        var discoveredGamesVmList = new List<LanWorkspaceCardViewModel>();
        
        foreach (var lanServer in _seenLanServers.Values)
        {
            // The scenario id is the file name up to its first dot: "maps/harbor.level.json" gives
            // "harbor.level.json" and then "harbor".
            var scenario = lanServer.Data.ScenarioPath.Split("/").Last();
            var scenarioId = scenario.Split(".").First();
            discoveredGamesVmList.Add(new LanWorkspaceCardViewModel(lanServer.Data.SessionTitle, lanServer.Data.PlayerCount, lanServer.Data.CreatedAt, lanServer.SenderIp, lanServer.Data.ScenarioPath, scenarioId));
        }

        return discoveredGamesVmList;
    }

    public void SetSeenLanServer(string key, SeenLanServer seenLanServer)
    {
        _seenLanServers[key] = seenLanServer;
    }
}

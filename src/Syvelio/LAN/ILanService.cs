/*
 * LAN discovery contract: seen servers stored by string key, the multicast address and discovery
 * port, card data for the lobby, and a selector visibility event.
 */
using System.Collections.Generic;
using System;
using Syvelio.Lobby.ViewModels;

namespace Syvelio.LAN;

public interface ILanService {
    List<LanWorkspaceCardViewModel> GetLanWorkspaceCardsData();
    void SetSeenLanServer(string key, SeenLanServer seenLanServer);
    Dictionary<string, SeenLanServer> GetSeenLanServers();
    string GetMulticastAddress();
    int GetDiscoveryPort();
    void OnLanSelectorVisibilityChange(bool isVisible);
    event Action<bool> OnLanSelectorVisibilityChanged;
}

/*
 * Holds the six display values of one LAN workspace card, all set by the constructor and left
 * writable afterwards.
 */
namespace Syvelio.Lobby.ViewModels;

using System;

public class LanWorkspaceCardViewModel
{
    public string Title { get; set; }
    public int PlayerCount { get; set; }
    /// <summary>
    /// DateTime is stored as given; any time-zone conversion or formatting happens wherever the
    /// card is shown.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public string CreatedByIp { get; set; }
    public string ScenarioPath { get; set; }
    public string SceneName { get; set; }

    public LanWorkspaceCardViewModel(string title, int playerCount, DateTime createdAt, string createdByIp, string scenarioPath, string sceneName)
    {
        Title = title;
        PlayerCount = playerCount;
        CreatedAt = createdAt;
        CreatedByIp = createdByIp;
        ScenarioPath = scenarioPath;
        SceneName = sceneName;
    }
}

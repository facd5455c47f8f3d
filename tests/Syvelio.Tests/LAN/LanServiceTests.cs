/*
 * Checks that LanService turns servers seen on the LAN into workspace cards, one per host-and-port
 * key. A later announcement under the same key replaces the earlier one. The scene name comes from
 * the scenario path.
 */
using System;
using System.Linq;
using System.Text.Json;
using Syvelio.LAN;
using Syvelio.Tests.Cloud;
using Xunit;

namespace Syvelio.Tests.LAN;

public class LanServiceTests
{
    /// <summary>
    /// The payload is sent through JSON and back so it has the shape of a deserialized packet.
    /// </summary>
    private static SeenLanServer Seen(string ip, string title, string scenarioPath, int players) => new()
    {
        // As LanScanner reads an announcement packet.
        Data = JsonSerializer.Deserialize<DiscoveryPayload>(JsonSerializer.Serialize(new DiscoveryPayload
        {
            SessionTitle = title,
            ScenarioPath = scenarioPath,
            CreatedAt = new DateTime(2026, 1, 2),
            PlayerCount = players
        }))!,
        LastMs = 1000,
        SenderIp = ip
    };

    [Fact]
    public void DiscoveredSessionsBecomeOneCardPerHostAndPortWithTheSceneName()
    {
        ILanService lan = new LanService(new TestPlatformSettings());
        lan.SetSeenLanServer("127.0.0.2:24567", Seen("127.0.0.2", "Old title", "res://scenarios/Workshop.tscn", 1));
        // This uses the same key as above, so "Morning" with 3 players replaces "Old title".
        lan.SetSeenLanServer("127.0.0.2:24567", Seen("127.0.0.2", "Morning", "res://scenarios/Workshop.tscn", 3));
        lan.SetSeenLanServer("127.0.0.3:24567", Seen("127.0.0.3", "Lab", "uid://abc", 1));

        var cards = lan.GetLanWorkspaceCardsData().OrderBy(c => c.CreatedByIp).ToList();
        Assert.Equal(2, cards.Count);
        Assert.Equal(("Morning", 3, "127.0.0.2", "res://scenarios/Workshop.tscn", "Workshop"),
            (cards[0].Title, cards[0].PlayerCount, cards[0].CreatedByIp, cards[0].ScenarioPath, cards[0].SceneName));
        Assert.Equal(new DateTime(2026, 1, 2), cards[0].CreatedAt);

        // LanScanner prunes stale hosts from the live dictionary.
        lan.GetSeenLanServers().Remove("127.0.0.2:24567");
        Assert.Equal("Lab", Assert.Single(lan.GetLanWorkspaceCardsData()).Title);
    }
}

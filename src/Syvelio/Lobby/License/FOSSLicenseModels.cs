namespace Syvelio.Lobby.License;

using System.Collections.Generic;
using System.Text.Json.Serialization;

public class LicenseInfo
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = "";
    [JsonPropertyName("url")]
    public string Url { get; set; } = "";

    [JsonPropertyName("text")]
    public string Text { get; set; } = "";
}

public class CopyrightInfo
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = "";
    [JsonPropertyName("files")]
    public List<string> Files { get; set; } = [];
    [JsonPropertyName("license")]
    public string License { get; set; } = "";

    public CopyrightInfo(List<string> copyrights)
    {
        Copyrights = copyrights;
    }

    [JsonPropertyName("copyrights")]
    public List<string> Copyrights { get; set; }

    /// <summary>
    /// Unlike the other strings, Note has no default, so it stays null when the JSON omits "note".
    /// </summary>
    [JsonPropertyName("note")]
    public string Note { get; set; }
}

public class LicenseData
{
    [JsonPropertyName("licenses")]
    public Dictionary<string, LicenseInfo> Licenses { get; set; } = [];

    [JsonPropertyName("components")]
    public List<CopyrightInfo> Copyrights { get; set; } = [];
}

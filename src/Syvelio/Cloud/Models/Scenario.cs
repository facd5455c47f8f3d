/*
 * Enumerations for scenario kinds and target platforms; each one starts with Unknown, so an unset
 * value defaults to it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Syvelio.Cloud.Models.Base;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Models;

public enum ScenarioType
{
    Unknown,
    /// <summary>
    /// BuiltInScenario carries a JSON name attribute whose text differs from the member name.
    /// </summary>
    [JsonPropertyName("QuantumMapScenario")]
    BuiltInScenario
}

public enum TargetPlatform
{
    Unknown,
    OculusQuest,
    WindowsStandalone,
    MacStandalone,
    AppleVisionPro,
}

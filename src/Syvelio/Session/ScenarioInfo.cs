/*
 * Record pairing a scenario's scene path and name with its language list.
 */
namespace Syvelio.Session;

public record ScenarioInfo(string Path, string Name, string[] Languages);

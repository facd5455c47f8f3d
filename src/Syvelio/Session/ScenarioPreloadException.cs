/*
 * Signals a scenario preload failure; ToString adds the scenario scene path after the default
 * exception text.
 */
using System;

namespace Syvelio.Session;

public class ScenarioPreloadException(string scenarioScenePath) : Exception
{
    public readonly string ScenarioScenePath = scenarioScenePath;

    public override string ToString() => base.ToString() + " Scenario scene path: " + ScenarioScenePath;
}

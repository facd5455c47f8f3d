/*
 * Signals a failed online-session join, keeping the attempted scenario scene path, language and
 * inner cause.
 */
using System;

namespace Syvelio.Session;

public class OnlineSessionJoinException(string scenarioScenePath, string language, Exception inner) : Exception("Failed to join online session", inner)
{
    public readonly string ScenarioScenePath = scenarioScenePath;
    public readonly string SessionLanguage = language;
}

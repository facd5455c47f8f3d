using System;
using System.Collections.Generic;
using System.Linq;
using Syvelio.Cloud.Models;
using Syvelio.Utilities;

namespace Syvelio.Cloud.Utilities
{
    public static class ScenarioUtils
    {
        private const string SupportsSubScenariosTagName = "supportsSubScenarios";

        /// <summary>
        /// True only when the "supportsSubScenarios" tag is present and equals "true" in any letter
        /// case.
        /// </summary>
        public static bool SupportsSubScenarios(ScenarioResponse scenario)
        {
            return scenario.Tags.TryGetValue(SupportsSubScenariosTagName, out var supportsSubScenaciosStr) &&
                supportsSubScenaciosStr.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Picks the highest Version whose AppVersion is set and no older than the running app, as
        /// SessionService lists them; an empty list throws.
        /// </summary>
        public static ScenarioVersion GetNewestCompatibleVersion(this List<ScenarioVersion> versions, string appVersion)
        {
            if (versions.Count < 1)
            {
                throw new ArgumentException("No versions were defined on this scenario");
            }

            var latestCompatibleVersion = versions
                .OrderBy(v => v.Version)
                .LastOrDefault(v =>
                {
                    // Versions without an AppVersion are never chosen.
                    var newer = v.AppVersion != null;

                    if (newer)
                    {
                        var compareResult = VersionUtils.Compare(appVersion, v.AppVersion);
                        // Accepts versions whose app version equals or is newer than the running one.
                        newer = compareResult is VersionUtils.ComparisonResult.Equal or VersionUtils.ComparisonResult.Less;
                    }

                    return newer;
                });

            // Throws when versions exist but none fit this app.
            if (latestCompatibleVersion == null)
            {
                throw new ArgumentException("Could not find a compatible version for this scenario");
            }

            return latestCompatibleVersion;
        }
    }
}

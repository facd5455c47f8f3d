/*
 * Names tags shared across cloud responses and checks a tagged response against this app's engine
 * project.
 */
using Syvelio.Cloud.Models.Base;
using Syvelio.Settings.App;

namespace Syvelio.Cloud.Utilities
{
    public static class SharedTagUtils
    {
        public const string SyvelioEngineProjectIdTagName = "syvelioEngineProjectId";
        public const string LanguageTagName = "language";
        
        /// <summary>
        /// Returns false when the tag is missing; the comparison is ordinal and case-sensitive.
        /// </summary>
        public static bool IsValidForThisApp(ICloudSettings cloudSettings, IResponseWithTags response)
        {
            return response.Tags.TryGetValue(SyvelioEngineProjectIdTagName, out var tagProjectId) &&
                tagProjectId == cloudSettings.EngineProjectId;
        }
    }
}

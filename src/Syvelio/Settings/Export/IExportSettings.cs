/*
 * Declares read-only export settings and the ImageBuildBehavior enum, whose three values go from
 * building no image, to building one, to building and pushing it to Scaleway.
 */
using Syvelio.Settings.App.Base;
using Syvelio.Utilities;

namespace Syvelio.Settings.Export;

public interface IExportSettings : ISyvelioSettings
{
    bool ArchiveLinuxBuildToTar { get; }
    bool DisableLightsOnExport { get; }
    ImageBuildBehavior ImageBuildBehavior { get; }
    DeploymentEnvVar<string> ScalewayRegion { get; }
    DeploymentEnvVar<string> ScalewayRegistryNamespace { get; }
}

public enum ImageBuildBehavior
{
    DoNotBuildImage,
    BuildImage,
    BuildAndPushImageToScaleway
}

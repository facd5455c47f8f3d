/*
 * Fills a Godot label, when it enters the tree, with the app version and a suffix naming the
 * deployment environment, both read from services in AppServiceLocator.
 */
namespace Syvelio.Lobby;

using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Settings.App;
using Syvelio.Utilities;

public partial class VersionLabel : Label
{
    public override void _Ready()
    {
        string appVersion = AppServiceLocator.Get<IPlatformInfo>().AppVersion;
        DeploymentEnv deploymentEnv = AppServiceLocator.Get<IPlatformSettings>().DeploymentEnv;
        // Production adds nothing, so only non-production builds show a tag, as in "Version V
        // (Staging)". Any other enum value, such as an undefined cast number, throws instead of
        // showing a blank suffix.
        string deploymentEnvString = deploymentEnv switch
        {
            DeploymentEnv.Development => " (Development)",
            DeploymentEnv.Staging => " (Staging)",
            DeploymentEnv.Production => string.Empty,
            DeploymentEnv.Unknown => " (Unknown)",
            _ => throw new System.ArgumentOutOfRangeException(
                $"Unknown deployment environment: {deploymentEnv}")
        };

        Text = $"Version {appVersion}{deploymentEnvString}";
    }
}

/*
 * Lists deployment environments; Development is value 0 and therefore the default, and Unknown
 * comes last.
 */
namespace Syvelio.Utilities;

public enum DeploymentEnv
{
    Development,
    Staging,
    Production,
    Unknown
}

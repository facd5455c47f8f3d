/*
 * Read-only platform facts about the running build, plus an operating system enum whose zero value
 * is Unknown.
 */
namespace Syvelio.Foundation;

public enum PlatformDevice {
    Unknown,
    Windows,
    MacOs,
    Linux,
    Android
}

public interface IPlatformInfo {
    bool IsEditor { get; }
    bool IsMovieMakerMode { get; }
    bool IsXrDevice { get; }
    bool IsDesktopDevice { get; }
    bool IsHeadless { get; }
    bool HasLocalPlayer { get; }
    PlatformDevice GetDevice();
    string AppVersion { get; }
    string AppName { get; }
}

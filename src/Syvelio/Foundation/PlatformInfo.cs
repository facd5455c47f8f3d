/*
 * Answers platform questions at run time from Godot's OS feature tags and the display server name,
 * and keeps the project's configured version and name. The two settings are read once in the
 * constructor, while the flags and GetDevice query the engine on every access. IsDesktopDevice is
 * simply the negation of the vr tag, and HasLocalPlayer the negation of headless.
 */
using Godot;

namespace Syvelio.Foundation;

/// <remarks>
/// To determine the platform, we look for OS features ( https://docs.godotengine.org/en/stable/tutorials/export/feature_tags.html ).
/// Don't use #if directives, because they don't work with the editor.
/// </remarks>
public class PlatformInfo : IPlatformInfo
{
    #region Const

    public const string ApplicationConfigVersionSetting = "application/config/version";
    public const string ApplicationConfigNameSetting = "application/config/name";


    // Platform Features
    private const string VrFeatureTag = "vr";
    private const string AndroidFeatureTag = "android";
    private const string WindowsFeatureTag = "windows";
    private const string MacOsFeatureTag = "macos";
    private const string LinuxFeatureTag = "linux";
    private const string EditorFeatureTag = "editor";
    private const string MovieMakerModeFeatureTag = "movie";
    /// <summary>
    /// This value is compared with DisplayServer.GetName() rather than checked as a feature tag,
    /// and a headless run counts as having no local player.
    /// </summary>
    private const string HeadlessDisplayServerName = "headless";


    private readonly string _appVersion;
    private readonly string _appName;

    #endregion


    #region Constructor

    public PlatformInfo()
    {
        // If either value read here is empty, the constructor throws, so a misconfigured project
        // fails when this service is created instead of when the value is first used.
        _appVersion = ProjectSettings.GetSetting(ApplicationConfigVersionSetting, new()).AsString();
        _appName = ProjectSettings.GetSetting(ApplicationConfigNameSetting, new()).AsString();

        // Fail early if project config is wrong.
        if (string.IsNullOrEmpty(_appVersion))
            throw new System.InvalidOperationException($"Project settings issue: {ApplicationConfigVersionSetting} is not set.");
        if (string.IsNullOrEmpty(_appName))
            throw new System.InvalidOperationException($"Project settings issue: {ApplicationConfigNameSetting} is not set.");
    }

    #endregion


    /// <inheritdoc/>
    public bool IsEditor => OS.HasFeature(EditorFeatureTag);

    /// <inheritdoc/>
    public bool IsMovieMakerMode => OS.HasFeature(MovieMakerModeFeatureTag);

    /// <inheritdoc/>
    public bool IsXrDevice => OS.HasFeature(VrFeatureTag);

    /// <inheritdoc/>
    public bool IsDesktopDevice => !IsXrDevice;

    /// <inheritdoc/>
    public bool IsHeadless => DisplayServer.GetName() == HeadlessDisplayServerName;

    /// <inheritdoc/>
    public bool HasLocalPlayer => !IsHeadless;

    /// <inheritdoc/>
    public string AppVersion => _appVersion;

    /// <inheritdoc/>
    public string AppName => _appName;


    /// <inheritdoc/>
    public PlatformDevice GetDevice()
    {
        // The tags are checked in this order and the first match wins, so if both android and
        // linux were present the result would be Android. The vr tag plays no part in picking the
        // device.
        if (OS.HasFeature(AndroidFeatureTag))
            return PlatformDevice.Android;

        if (OS.HasFeature(WindowsFeatureTag))
            return PlatformDevice.Windows;

        if (OS.HasFeature(MacOsFeatureTag))
            return PlatformDevice.MacOs;

        if (OS.HasFeature(LinuxFeatureTag))
            return PlatformDevice.Linux;

        // This is reached only when none of the four tags is present.
        return PlatformDevice.Unknown;
    }

}

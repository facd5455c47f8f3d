namespace Syvelio.Settings.App.Base;

/// <summary>
/// Marks the app's settings groups, each read from the project settings.
/// </summary>
public interface ISyvelioSettings
{
}

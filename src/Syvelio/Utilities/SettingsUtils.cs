/*
 * Thin wrappers over Godot's ProjectSettings under the syvelio/ key prefixes: getters fall back to
 * a default when a key is absent, RegisterSetting declares a key with its default and editor type
 * info, and the setters change values in memory unless SaveSetting or SaveSettings writes them to
 * disk.
 */
using Godot;
using Godot.Collections;
using System;

namespace Syvelio.Utilities;

public static class SettingsUtils
{
  public const string RootPrefix = "syvelio";
  public const string CloudPrefix = "syvelio/cloud/";
  public const string PlatformPrefix = "syvelio/platform/";
  public const string VoicePrefix = "syvelio/voice/";
  public const string ExportPrefix = "syvelio/export/";

  #region Getters

  public static string GetString(string path, string defaultValue = "")
      => ProjectSettings.HasSetting(path) ? ProjectSettings.GetSetting(path).AsString() : defaultValue;

  public static int GetInt(string path, int defaultValue = 0)
      => ProjectSettings.HasSetting(path) ? ProjectSettings.GetSetting(path).AsInt32() : defaultValue;

  public static bool GetBool(string path, bool defaultValue = false)
      => ProjectSettings.HasSetting(path) ? ProjectSettings.GetSetting(path).AsBool() : defaultValue;

  public static float GetFloat(string path, float defaultValue = 0F)
      => ProjectSettings.HasSetting(path) ? ProjectSettings.GetSetting(path).AsSingle() : defaultValue;

  #endregion

  #region Setters

  public static void SetSetting(string path, Variant value)
      => ProjectSettings.SetSetting(path, value);

  public static void RegisterSetting(
      string path,
      Variant defaultValue,
      Variant.Type type,
      bool isShared = true,
      PropertyHint propertyHint = PropertyHint.None,
      string hintString = ""
  )
  {
    // An existing value is kept; only a missing key receives the default.
    if (!ProjectSettings.HasSetting(path))
      ProjectSettings.SetSetting(path, defaultValue);

    // The initial value marks the default, which ProjectSettings uses to revert the key and to
    // leave unchanged values out when saving.
    ProjectSettings.SetInitialValue(path, defaultValue);
    ProjectSettings.SetAsBasic(path, isShared);

    // Gives the editor the key's type and hint so it shows a matching field.
    ProjectSettings.AddPropertyInfo(new Godot.Collections.Dictionary
    {
      ["name"] = path,
      ["type"] = (int)type,
      ["hint"] = (int)propertyHint,
      ["hint_string"] = hintString
    });
  }

  public static void SaveSetting(string path, Variant value)
  {
    ProjectSettings.SetSetting(path, value);
    SaveSettings();
  }

  public static void SaveSettings()
      => ProjectSettings.Save();

  #endregion
}

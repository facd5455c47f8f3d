/*
 * Stores the app language in local player settings and applies it to Godot's TranslationServer.
 * SetAppLanguage checks the id against a fixed list, then saves it, sets the locale and raises
 * AppLanguageChanged; GetAppLanguage returns "en" when nothing is stored.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.Foundation.Observability;
using Syvelio.Settings.Player;

namespace Syvelio.Localization;

public class LocalizationService : ILocalizationService
{
    public const string DefaultAppLanguage = "en";
    private readonly ILocalPlayerSettingsService _localPlayerSettings;

    public LocalizationService(ILocalPlayerSettingsService localPlayerSettingsService)
    {
        _localPlayerSettings = localPlayerSettingsService;
        // Re-applies the stored value at startup, replacing an unsupported one with the default;
        // no handler can be attached yet, so this event goes unheard.
        SetAppLanguage(GetAppLanguage());
    }

    public event OnAppLanguageChanged AppLanguageChanged;

    private static readonly string[] SupportedLanguagesInternal = {"en", "da", "fr", "pt_BR", "pt"};
    public static IReadOnlyList<string> SupportedLanguages => SupportedLanguagesInternal;
    
    public void SetAppLanguage(string localeId)
    {
        var language = localeId;
        // Matching is exact, so "EN" or "pt_PT" falls back to "en".
        if (!SupportedLanguages.Contains(localeId))
        {
            Log.Write($"Unsupported language: '{localeId}', fallback to default.", LogLevel.Warning);
            language = DefaultAppLanguage;
        }

        Log.Write($"Set app language to {language}", LogLevel.Debug);
        _localPlayerSettings.SetString("AppLanguage", language);
        TranslationServer.SetLocale(language);
        AppLanguageChanged?.Invoke(language);
    }

    public string GetAppLanguage()
    {
        if (!_localPlayerSettings.HasKey("AppLanguage"))
        {
            return DefaultAppLanguage;
        }

        return _localPlayerSettings.GetString("AppLanguage");
    }
}

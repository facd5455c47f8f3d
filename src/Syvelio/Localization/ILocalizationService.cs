namespace Syvelio.Localization;

// Intended to allow user to easily change language, as we currently use locale in some places
/// <summary>
/// Defines a simple localization service. Available names for languages can be obtained from LocalizationDatabase.
/// </summary>
public interface ILocalizationService
{
    /// <summary>
    /// Triggered when App language is changed.
    /// </summary>
    event OnAppLanguageChanged AppLanguageChanged;
    
    /// <summary>
    /// Sets the app level language. Expected name of the language (not code, example Indonesia instead of id).
    /// </summary>
    /// <param name="localeId">the name of the language to be used.</param>
    void SetAppLanguage(string localeId);
    
    /// <summary>
    /// Gets the app level language.
    /// </summary>
    string GetAppLanguage();
}

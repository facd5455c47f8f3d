/*
 * Declares a delegate type that takes a localeId string and returns nothing.
 */
namespace Syvelio.Localization;

public delegate void OnAppLanguageChanged(string localeId);

/*
 * First-launch language picker. _Ready resolves the settings and localization services and wires
 * the submit button, and Refresh clears the selection. Submitting with a chosen language records
 * the first-launch flag, applies the language and raises SubmitPressed.
 */
using System;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Localization;
using Syvelio.Settings.Player;
using Syvelio.UI.Theme.Custom.Dropdown;

namespace Syvelio.Lobby;

public partial class UIWelcomeScreen : Control
{
    [Export]
    private SyvelioDropdown? _dropdown;

    [Export]
    private Button? _submitButton;

    public event Action? SubmitPressed;

    private ILocalPlayerSettingsService _localPlayerSettings;
    private ILocalizationService _localizationService;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _dropdown);
        AssertionExceptionCustom.AssertNotNull(this, _submitButton);

        _localPlayerSettings = AppServiceLocator.Get<ILocalPlayerSettingsService>();
        _localizationService = AppServiceLocator.Get<ILocalizationService>();

        _submitButton.Pressed += OnSubmitPressed;
    }

    public void Refresh()
    {
        AssertionExceptionCustom.AssertNotNull(this, _dropdown);
        // Index -1 leaves nothing selected, so submit does nothing until the player picks a
        // language.
        _dropdown.Select(-1);
    }

    private void OnSubmitPressed()
    {
        AssertionExceptionCustom.AssertNotNull(this, _dropdown);

        // Without a valid selection the press is ignored and no event fires. Both the flag and the
        // language are set before listeners run.
        if (_dropdown.GetSelectedIndex() >= 0 && !string.IsNullOrEmpty(_dropdown.GetSelectedValue()))
        {
            var languageCode = _dropdown.GetSelectedValue();
            _localPlayerSettings.SetString("FirstLaunch", "true");
            _localizationService.SetAppLanguage(languageCode);
            SubmitPressed?.Invoke();
        }
    }
}

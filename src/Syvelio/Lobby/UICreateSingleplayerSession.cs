/*
 * Presents a lobby panel where the user picks a scenario and a language, then raises CreatePressed
 * with the scenario path and language, or raises CancelPressed, or hands quitting to shared dialog
 * code. Scenarios come from the session service's JoinableScenarios. Refresh shows a disabled
 * loading entry, then fills the list with those names in order. The language dropdown stays
 * disabled until a scenario is chosen. Dropdown positions are used directly as indexes into
 * JoinableScenarios, so both must keep the same order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Session;
using Syvelio.UI;
using Syvelio.UI.Theme.Custom.Dropdown;

namespace Syvelio.Lobby
{
    public partial class UICreateSingleplayerSession : Control
    {
        [Export]
        private SyvelioDropdown _languageSelection;
        
        [Export]
        private OptionButton _scenarioSelection;
        
        [Export]
        private Button _createButton;
        
        [Export]
        private Label _error;
        
        [Export]
        private Button _cancelButton;
        
        [Export]
        private Button _quitButton;

        /// <summary>
        /// Both services are resolved once from the locator when the node is constructed, not when
        /// it enters the tree.
        /// </summary>
        private readonly ISessionService _sessionService = AppServiceLocator.Get<ISessionService>();
        private readonly IAppEventService _appEventService = AppServiceLocator.Get<IAppEventService>();
        private readonly CancellationTokenSource _cancellation = new();
        public event Action CancelPressed;
        public event CreatePressedHandler CreatePressed;

        public override void _Ready()
        {
            AssertionExceptionCustom.AssertNotNull(this, _languageSelection);
            AssertionExceptionCustom.AssertNotNull(this, _scenarioSelection);
            AssertionExceptionCustom.AssertNotNull(this, _createButton);
            AssertionExceptionCustom.AssertNotNull(this, _error);
            AssertionExceptionCustom.AssertNotNull(this, _cancelButton);
            AssertionExceptionCustom.AssertNotNull(this, _quitButton);
            
            // Two handlers share this signal: one updates the create button and error text, the
            // other reloads the language choices for the chosen scenario.
            _scenarioSelection.ItemSelected += _ => Validate();
            _scenarioSelection.ItemSelected += index => UpdateScenarioLanguageDropDown((int)index);
            
            _createButton.Pressed += CreateButtonOnPressed;
            _cancelButton.Pressed += CancelButtonOnPressed;
            _quitButton.Pressed += OnQuitPressed;
            
            // Passing -1 clears and disables the language dropdown until a scenario is picked.
            UpdateScenarioLanguageDropDown(-1);
        }

        public override void _ExitTree()
        {
            _cancellation.Cancel();
        }
        
        /// <summary>
        /// Any exception is only logged, so if repopulating fails the list can be left showing just
        /// the disabled loading entry.
        /// </summary>
        public void Refresh()
        {
            try
            {
                ResetScenarioSelectionToLoadingState(_scenarioSelection);
                RePopulateScenarioSelection(_scenarioSelection, _sessionService.JoinableScenarios);
                _languageSelection.Select(-1);
                _languageSelection.Disable(true);
            }
            catch (Exception e)
            {
                Log.Write(e.ToString(), LogLevel.Error, LogContext.None, true);
            }
        }

        private void Validate()
        {
            var errors = new StringBuilder();
            var disable = false;
            // A Selected value of -1 means nothing is chosen; only this case blocks creation.
            if (_scenarioSelection.Selected == -1)
            {
                errors.AppendLine("Please select an environment.");
                disable = true;
            }
            
            _createButton.Disabled = disable;
            _error.Text = errors.ToString();
        }
        
        private void UpdateScenarioLanguageDropDown(int selectedScenarioIndex)
        {
            if (selectedScenarioIndex < 0)
            {
                _languageSelection.Select(-1);
                _languageSelection.Disable(true);
                return;
            }
            // The dropdown position, not the item ID, indexes the list: with scenarios A, B, C,
            // choosing C gives Selected 2 and JoinableScenarios[2], though its ID is 3.
            var scenario = _sessionService.JoinableScenarios[selectedScenarioIndex];
            // A scenario with null Languages is treated as having none, and the first enabled
            // entry is then selected.
            _languageSelection.SetItemsToBeEnabled(scenario.Languages ?? Array.Empty<string>());
            _languageSelection.Select(0);
            _languageSelection.Disable(false);
        }

        private void CreateButtonOnPressed()
        {
            // Validate normally keeps the button disabled here, so reaching this throw means the
            // selection and button state disagree.
            if (_scenarioSelection.Selected == -1)
            {
                throw new InvalidOperationException("Tried to create a session with no scenario");
            }

            var scenario = _sessionService.JoinableScenarios[_scenarioSelection.Selected];
            var language = _languageSelection.GetSelectedValue();
            CreatePressed?.Invoke(scenario.Path, language);
        }

        private void CancelButtonOnPressed()
        {
            CancelPressed?.Invoke();
        }

        private void ResetScenarioSelectionToLoadingState(OptionButton scenarioSelection)
        {
            scenarioSelection.Clear();
            scenarioSelection.AddItem("Loading...", 0);
            scenarioSelection.SetItemDisabled(0, true);
            Validate();
        }

        private void RePopulateScenarioSelection(OptionButton scenarioSelection, IReadOnlyList<ScenarioInfo> joinableScenarios)
        {
            scenarioSelection.Clear();
            var index = 0;
            foreach (var scenario in joinableScenarios)
            {
                // IDs start at 1, so scenarios A and B get IDs 1 and 2 at positions 0 and 1.
                index++; // Zero is reserved for loading...
                scenarioSelection.AddItem(scenario.Name, index);
            }
            
            Validate();
        }

        private void OnItemEdited(BaseButton _)
        {
            Validate();
        }
        
        private void OnQuitPressed()
        {
            // Quitting goes through the shared dialog helper, which is given the app event
            // service.
            UIDialogUtils.OnQuitPressed(_appEventService);
        }

        /// <summary>
        /// Subscribers get the chosen scenario's path and the language value read from the
        /// dropdown.
        /// </summary>
        public delegate void CreatePressedHandler(string scenarioPath, string language);
    }
}

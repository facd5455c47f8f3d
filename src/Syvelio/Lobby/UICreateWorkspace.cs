/*
 * Drives a form for starting a new session. The user types a title, picks a scenario from a
 * dropdown filled asynchronously by the session service, then picks a language offered by that
 * scenario's newest version. Each scenario list is mirrored into a cache list in the same order,
 * so a dropdown index can be turned back into the scenario object. Validation reruns on title and
 * scenario changes and disables the create button while an input is missing. The form creates
 * nothing itself; it raises CreatePressed or CancelPressed for its owner, and a shortcut path
 * fills in defaults and raises CreatePressed at once.
 */
using Godot;
using Syvelio.Cloud.Models;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Syvelio.UI;
using Syvelio.UI.Theme.Custom.Dropdown;

namespace Syvelio.Lobby
{
    public partial class UICreateWorkspace : Godot.Control
    {
        /// <summary>
        /// Receives the session title, the value of the selected language item, and the scenario
        /// object looked up in the cache.
        /// </summary>
        public delegate void CreatePressedHandler(string sessionName, string language, ScenarioResponse scenario);

        [Export] private LineEdit _titleField;
        [Export] private SyvelioDropdown _scenarioSelection;
        [Export] private Godot.Button _createButton;
        [Export] private Label _error;
        [Export] private Button _cancelButton;
        [Export] private Button _quitButton;
        [Export] private SyvelioDropdown _languageSelection;

        public event Action CancelPressed;
        public event CreatePressedHandler CreatePressed;

        /// <summary>
        /// Its token is passed to every scenario fetch and is cancelled when the node leaves the
        /// tree; being readonly, it is never replaced, so it serves this instance's whole life.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cancellation = new();

        /// <summary>
        /// Cleared whenever the dropdown shows its loading placeholder, so during a fetch the cache
        /// is empty even though the dropdown holds one item.
        /// </summary>
        private readonly List<ScenarioResponse> _cachedScenariosByIndex = [];

        private ISessionService _sessionService;
        private IAppEventService _appEventService;

        /// <summary>
        /// Set once a random title has been offered, so later focus keeps what the user typed;
        /// Refresh clears it so the next opening gets a fresh suggestion.
        /// </summary>
        private bool _randomNameSuggestionWasGenerated = false;
        private static readonly string[] Words = new[]
        {
            "Echo", "Vertex", "Apex", "Nexus", "Haven", "Pulse", "Forge",
            "Summit", "Ember", "Void", "Arc", "Zenith", "Solace", "Flux",
            "Rift", "Vortex", "Lumen", "Stride", "Crest", "Beacon",
            "Horizon", "Drift", "Nova", "Veil", "Prism", "Mirage",
            "Realm", "Verge", "Spectra", "Obsidian", "Cipher",
            "Warden", "Sentinel", "Epoch", "Aurora", "Solstice", "Halo"
        };
        internal static string RandomWord()
        {
            // GD.RandRange with ints includes both ends, so the upper bound is Length - 1; with 37
            // words the index runs from 0 to 36.
            int index = GD.RandRange(0, Words.Length - 1);
            return Words[index];
        }

        public override void _Ready()
        {
            // Every handler wired below uses these controls, so missing exports are caught here
            // rather than on first input.
            AssertionExceptionCustom.AssertNotNull(this, _titleField);
            AssertionExceptionCustom.AssertNotNull(this, _scenarioSelection);
            AssertionExceptionCustom.AssertNotNull(this, _createButton);
            AssertionExceptionCustom.AssertNotNull(this, _error);
            AssertionExceptionCustom.AssertNotNull(this, _cancelButton);
            AssertionExceptionCustom.AssertNotNull(this, _quitButton);
            AssertionExceptionCustom.AssertNotNull(this, _languageSelection);
            
            _sessionService = AppServiceLocator.Get<ISessionService>();
            _appEventService = AppServiceLocator.Get<IAppEventService>();

            // Both handlers listen to the same signal: one revalidates, the other rebuilds the
            // language list for the chosen scenario index.
            _scenarioSelection.ItemSelected += (i, a) => Validate();
            _scenarioSelection.ItemSelected += (i, s) => UpdateScenarioLanguageDropDown(i);
            _createButton.Pressed += CreateButtonOnPressed;
            _cancelButton.Pressed += CancelButtonOnPressed;
            _quitButton.Pressed += OnQuitPressed;
            _titleField.TextChanged += s => Validate();
            // Pressing Enter only drops focus; it never submits the form.
            _titleField.TextSubmitted += s => _titleField.ReleaseFocus();
        }

        public override void _ExitTree()
        {
            _cancellation.Cancel();
        }

        /// <summary>
        /// Declared async void so callers can fire it like a plain method; every failure, including
        /// a cancelled fetch, is caught and logged rather than escaping.
        /// </summary>
        public async void Refresh()
        {
            try
            {
                AssertionExceptionCustom.AssertNotNull(this, _titleField);
                AssertionExceptionCustom.AssertNotNull(this, _languageSelection);
                AssertionExceptionCustom.AssertNotNull(this, _scenarioSelection);

                // With both selections at -1, Validate reports a missing scenario, and the
                // language dropdown stays disabled until a scenario is chosen.
                _scenarioSelection.Select(-1);
                _languageSelection.Select(-1);

                _languageSelection.Disable(true);

                _titleField.Text = string.Empty;
                _randomNameSuggestionWasGenerated = false;
                
                ResetScenarioSelectionToLoadingState(_scenarioSelection, _cachedScenariosByIndex);
                var scenarios = await _sessionService.GetCompatibleScenarios(_cancellation.Token);
                
                // Replaces the loading item with one item per fetched scenario and refills the
                // cache in matching order.
                RePopulateScenarioSelection(_scenarioSelection, scenarios, _cachedScenariosByIndex);
            }
            catch (Exception ex)
            {
                Foundation.Observability.Log.Write(ex.ToString(), Foundation.Observability.LogLevel.Error, Foundation.Observability.LogContext.None, true);
            }
        }

        /// <summary>
        /// Offers a two-word title such as "Nova Halo" the first time the field gains focus after a
        /// Refresh, then revalidates so the button reflects the new text.
        /// </summary>
        private void TitleFieldOnFocusEntered()
        {
            AssertionExceptionCustom.AssertNotNull(this, _titleField);
            
            if (!_randomNameSuggestionWasGenerated)
            {
                _randomNameSuggestionWasGenerated = true;
                _titleField.Text = $"{RandomWord()} {RandomWord()}";
                Validate();
            }
        }

        /// <summary>
        /// Builds one translated line per missing input, so both messages can show at once.
        /// Example: an empty title with no scenario gives two lines and a disabled button; a filled
        /// title with a chosen scenario gives empty error text and an enabled button.
        /// </summary>
        private void Validate()
        {
            AssertionExceptionCustom.AssertNotNull(this, _scenarioSelection);
            AssertionExceptionCustom.AssertNotNull(this, _languageSelection);
            AssertionExceptionCustom.AssertNotNull(this, _createButton);
            AssertionExceptionCustom.AssertNotNull(this, _error);

            var sb = new StringBuilder();
            bool invalid = false;

            var sessionNameIsEmptyMessage = TranslationServer.Translate("LOBBY_SESSION_CREATE_6");
            var noScenarioSelectedMessage = TranslationServer.Translate("LOBBY_SESSION_CREATE_7");
            
            // The null-conditional makes a missing title field count as an empty title.
            if (string.IsNullOrEmpty(_titleField?.Text))
            {
                sb.AppendLine(sessionNameIsEmptyMessage);
                invalid = true;
            }
            if (_scenarioSelection.GetSelectedIndex() == -1)
            {
                sb.AppendLine(noScenarioSelectedMessage);
                invalid = true;
            }

            _createButton.Disabled = invalid;
            _error.Text = sb.ToString();
        }

        private void CreateButtonOnPressed()
        {
            AssertionExceptionCustom.AssertNotNull(this, _titleField);
            AssertionExceptionCustom.AssertNotNull(this, _scenarioSelection);
            AssertionExceptionCustom.AssertNotNull(this, _languageSelection);

            var scenarioIndex = _scenarioSelection.GetSelectedIndex();
            // Throws instead of indexing the cache with -1, even though Validate normally keeps
            // the button disabled in this state.
            if (scenarioIndex == -1)
            {
                throw new InvalidOperationException("Tried to create a session with no scenario");
            }
            // Dropdown items and the cache are filled in the same order, so item k is cache entry k.
            var scenario =_cachedScenariosByIndex[scenarioIndex];
            var language = _languageSelection.GetSelectedValue();
            
            CreatePressed?.Invoke(_titleField.Text, language, scenario);
        }
        
        /// <summary>
        /// Skips the form: selects the first language, fetches scenarios, takes the first one and
        /// raises CreatePressed with a title built from the local player's name and one random
        /// word. If the fetch returns no scenarios, indexing 0 throws, the catch logs it, and
        /// nothing is raised.
        /// </summary>
        public async void CreateAndJoinFirstScenario()
        {
            try
            {
                AssertionExceptionCustom.AssertNotNull(this, _titleField);
                AssertionExceptionCustom.AssertNotNull(this, _languageSelection);
                AssertionExceptionCustom.AssertNotNull(this, _scenarioSelection);

                _languageSelection.Select(0);
                ResetScenarioSelectionToLoadingState(_scenarioSelection, _cachedScenariosByIndex);
                var scenarios = await _sessionService.GetCompatibleScenarios(_cancellation.Token);
                
                RePopulateScenarioSelection(_scenarioSelection, scenarios, _cachedScenariosByIndex);
                var scenario = _cachedScenariosByIndex[0];
                
                var language = _languageSelection.GetSelectedValue();

                // The bool from TryGetName is not checked; the title uses whatever value player
                // holds afterwards.
                AppServiceLocator.Get<Foundation.ILocalPlayerInfoService>().TryGetName(out var player);
                // Same inclusive 0 to Length - 1 range as RandomWord.
                var word = Words[GD.RandRange(0, Words.Length - 1)];
                CreatePressed?.Invoke($"{player} {word}", language, scenario);
            }
            catch (Exception ex)
            {
                Foundation.Observability.Log.Write(ex.ToString(), Foundation.Observability.LogLevel.Error, Foundation.Observability.LogContext.None, true);
            }
        }

        private void CancelButtonOnPressed()
        {
            CancelPressed?.Invoke();
        }

        /// <summary>
        /// Empties the dropdown and the cache, then adds one translated loading item and disables
        /// it so it cannot be picked; the Validate call then disables create because no scenario is
        /// selected.
        /// </summary>
        private void ResetScenarioSelectionToLoadingState(SyvelioDropdown scenarioSelection, List<ScenarioResponse> cachedScenariosByIndex)
        {
            AssertionExceptionCustom.AssertNotNull(this, _scenarioSelection);
            
            _scenarioSelection.Clear();
            cachedScenariosByIndex.Clear();
            scenarioSelection.Clear();
            scenarioSelection.AddItems(new string[]
            {
                TranslationServer.Translate("LABEL_LOADING")
            });
            scenarioSelection.SetItemDisabled(0, true);
            
            Validate();
        }
        
        /// <summary>
        /// Scenario names become item labels, and the scenario objects go into the cache at
        /// matching positions: scenarios [A, B] give items 0 and 1 labelled with A's and B's names,
        /// and cache [A, B]. An empty result leaves both empty, so create stays disabled.
        /// </summary>
        private void RePopulateScenarioSelection(SyvelioDropdown scenarioSelection,
            List<ScenarioResponse> scenarios, List<ScenarioResponse> cachedScenariosByIndex)
        {
            AssertionExceptionCustom.AssertNotNull(this, _scenarioSelection);
            
            scenarioSelection.Clear();
            cachedScenariosByIndex.Clear();
            List<string> models = [];
            foreach (var scenario in scenarios)
            {
                cachedScenariosByIndex.Add(scenario);
                models.Add(scenario.ScenarioName);
            }

            _scenarioSelection.AddItems(models.ToArray());
            Validate();
        }

        private void OnItemEdited(BaseButton _)
        {
            Validate();
        }

        private void OnQuitPressed()
        {
            // Passes the quit request to the shared dialog helper along with the app event
            // service.
            UIDialogUtils.OnQuitPressed(_appEventService);
        }

        /// <summary>
        /// Offers the languages of the chosen scenario's newest version. Example: versions 1, 3 and
        /// 2 pick version 3, whose languages become the enabled items; item 0 is then selected and
        /// the dropdown enabled.
        /// </summary>
        private void UpdateScenarioLanguageDropDown(int selectedScenarioIndex)
        {
            AssertionExceptionCustom.AssertNotNull(this, _languageSelection);
            
            // Keeps the entry with the highest Version, and the earlier one on ties. Aggregate
            // throws if Versions is empty. Uses the same index mapping as CreateButtonOnPressed.
            var latestVersion = _cachedScenariosByIndex[selectedScenarioIndex].Versions.Aggregate((max, p) => p.Version > max.Version ? p : max);
            _languageSelection.SetItemsToBeEnabled(latestVersion.Languages.ToArray());
            _languageSelection.Select(selectedScenarioIndex < 0 ? -1 : 0);
            _languageSelection.Disable(selectedScenarioIndex < 0);
        }
    }
}

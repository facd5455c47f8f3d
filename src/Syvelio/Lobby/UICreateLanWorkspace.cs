/*
 * Lets the user choose a title and scenario for a new LAN session, then passes them out through
 * events. _Ready checks the exported controls and wires their signals. Refresh puts back the
 * default title and rebuilds the scenario list from the session service, keeping a path list in
 * step with the option positions. Validate runs after every edit and rebuild, setting whether
 * Create can be pressed and what the error label shows. Create looks up the path by selected
 * position and raises CreatePressed, while Cancel and Quit only pass their press on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Observability;
using Syvelio.Session;
using Godot;
using Syvelio.UI;
using String = System.String;

namespace Syvelio.Lobby;

/// <summary>
/// Lobby sub-screen that asks user for a title and environment (scenario).
/// On accept it emits CreatePressed(title, scenarioPath).
/// </summary>
public partial class UICreateLanWorkspace : Control
{
    public delegate void CreatePressedHandler(string sessionTitle, string scenarioPath);

    public event Action CancelPressed;

    public event CreatePressedHandler CreatePressed;

    [Export] private LineEdit _titleField;
    [Export] private OptionButton _scenarioSelection;
    [Export] private Button _createButton;
    [Export] private Label _error;
    [Export] private Button _cancelButton;
    [Export] private Button _quitButton;

    /// <summary>
    /// Cancelled in _ExitTree when the node leaves the scene tree.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();
    /// <summary>
    /// Holds the scenario path for each option position, so position 0 holds the first scenario's
    /// path.
    /// </summary>
    private readonly List<string> _cachedScenariosByIndex = new();
    /// <summary>
    /// Resolved from the locator when the object is built, before _Ready runs.
    /// </summary>
    private readonly ISessionService _sessionService = AppServiceLocator.Get<ISessionService>();

    private IAppEventService _appEventService;
    private bool _randomNameSuggestionWasGenerated;

    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, this._titleField);
        AssertionExceptionCustom.AssertNotNull(this, this._scenarioSelection);
        AssertionExceptionCustom.AssertNotNull(this, this._createButton);
        AssertionExceptionCustom.AssertNotNull(this, this._error);
        AssertionExceptionCustom.AssertNotNull(this, this._cancelButton);
        AssertionExceptionCustom.AssertNotNull(this, this._quitButton);

        _appEventService = AppServiceLocator.Get<IAppEventService>();

        // Both selection and text changes rerun Validate, so the Create button's state stays
        // current.
        this._scenarioSelection.ItemSelected += (_) => this.Validate();

        this._createButton.Pressed += this.CreateButtonOnPressed;

        this._cancelButton.Pressed += this.CancelButtonOnPressed;

        this._quitButton.Pressed += this.OnQuitPressed;

        this._titleField.TextChanged += (_) => this.Validate();
        // Pressing Enter in the title field only drops focus and does not create a session.
        this._titleField.TextSubmitted += (_) => this._titleField.ReleaseFocus();
    }

    public override void _ExitTree()
    {
        this._cancellation.Cancel();
    }

    public void Refresh()
    {
        try
        {
            AssertionExceptionCustom.AssertNotNull(this, this._titleField);
            AssertionExceptionCustom.AssertNotNull(this, this._scenarioSelection);

            this._titleField.Text = "LAN session";
            this._randomNameSuggestionWasGenerated = false;

            // The reset clears both lists and shows a disabled "Loading..." item; the repopulate
            // then clears both again and fills them from JoinableScenarios.
            this.ResetScenarioSelectionToLoadingState(this._scenarioSelection, this._cachedScenariosByIndex);
            this.RePopulateScenarioSelection(this._scenarioSelection, this._cachedScenariosByIndex);
        }
        catch (Exception e)
        {
            // Errors during refresh are logged and not rethrown, so the caller carries on.
            Log.Write(e.ToString(), LogLevel.Error, LogContext.None, true);
        }
    }

    private void Validate()
    {
        AssertionExceptionCustom.AssertNotNull(this, this._scenarioSelection);
        AssertionExceptionCustom.AssertNotNull(this, this._createButton);
        AssertionExceptionCustom.AssertNotNull(this, this._error);

        var errorMessage = new StringBuilder();
        var lockCreateButton = false;

        // A null field or empty text both count as missing, but a title made only of spaces
        // passes.
        if (String.IsNullOrEmpty(_titleField?.Text))
        {
            errorMessage.AppendLine("Please select a title.");
            lockCreateButton = true;
        }

        if (this._scenarioSelection.Selected == -1)
        {
            errorMessage.AppendLine("Please select an environment.");
            lockCreateButton = true;
        }

        // The button is disabled if either check fails, and the label lists every failed message,
        // one per line, or is empty when both pass.
        this._createButton.Disabled = lockCreateButton;

        this._error.Text = errorMessage.ToString();
    }

    private void CreateButtonOnPressed()
    {
        AssertionExceptionCustom.AssertNotNull(this, this._titleField);
        AssertionExceptionCustom.AssertNotNull(this, this._scenarioSelection);

        // Throws, not returns, if a press arrives with nothing selected.
        if (this._scenarioSelection.Selected == -1)
        {
            throw new InvalidOperationException("Tried to create a session with no scenario");
        }

        // Selected is a position, not an item id, so it indexes the path list directly; for
        // scenarios A and B, choosing B gives 1 and A's neighbour path.
        var scenario = this._cachedScenariosByIndex[this._scenarioSelection.Selected];
        this.CreatePressed?.Invoke(_titleField.Text, scenario);
    }

    private void CancelButtonOnPressed()
    {
        CancelPressed?.Invoke();
    }

    private void ResetScenarioSelectionToLoadingState(OptionButton scenarioSelection, List<String> cachedScenariosByIndex)
    {
        cachedScenariosByIndex.Clear();

        scenarioSelection.Clear();

        scenarioSelection.AddItem("Loading...", 0);

        // Disabling the placeholder means it cannot be picked as a scenario.
        scenarioSelection.SetItemDisabled(0, true);

        this.Validate();
    }

    private void RePopulateScenarioSelection(OptionButton scenarioSelection, List<String> cachedScenariosByIndex)
    {
        scenarioSelection.Clear();
        cachedScenariosByIndex.Clear();

        foreach (var scenario in _sessionService.JoinableScenarios)
        {
            cachedScenariosByIndex.Add(scenario.Path);

            // The id is the count after the add, so ids run 1, 2, 3 while positions run 0, 1, 2;
            // the lookup on Create uses positions only.
            var itemIndex = cachedScenariosByIndex.Count;

            scenarioSelection.AddItem(scenario.Name, itemIndex);
        }

        this.Validate();
    }

    /// <summary>
    /// Ignores the button argument and just reruns Validate.
    /// </summary>
    private void OnItemEdited(BaseButton _)
    {
        this.Validate();
    }

    private void OnQuitPressed()
    {
        UIDialogUtils.OnQuitPressed(_appEventService);
    }
}

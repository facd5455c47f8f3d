using Godot;
using Syvelio.UI.Clipboard.Common;
using Syvelio.Foundation.Debug;
using VALLANOR.VALLANOR.Scripts;
using VALLANOR.VALLANOR.Scripts.Authoring;

namespace VALLANOR.VALLANOR.Scripts;

/// <summary>
/// A container class for the help panel of minigame.
/// </summary>
[GlobalClass]
public partial class HelpTabContentContainer : TabContentContainer
{
    #region Properties

    #region Export

    [Export] private Label _currentProcedureIndexLabel;
    [Export] private Label _currentProcedureLabel;

    [Export] private Label _helpTextLabel;
    [Export] private string _defaultHintText = "";

    [Export] private ProcedureButton[] _stateButtons;

    [Export] private ModuleButton[] _moduleButtons;

    [Export] private Button _startProcessButton;
    [Export] private Button _restartProcessButton;

    #endregion

    #region Public

    /// <summary>
    /// Called when hint text changes are requested
    /// </summary>
    public static System.Action<string> RequestHintTextChange;
    
    /// <summary>
    /// <see cref="ProcedureManager.CurrentlyShownProcedure"/> changed
    /// </summary>
    public static System.Action RequestHelpTextDistribution;

    /// <summary>
    /// The current state of the module buttons (true if on and false if off).
    /// </summary>
    public static bool[] ModuleButtonStates;

    #endregion

    #region Private

    /// <summary>
    /// The selected state button index
    /// </summary>
    private static int _selectedProcedurePage = 0;

    /// <summary>
    /// The previously selected procedure in progress used to compare when having some sort of rollback
    /// </summary>
    private static int _previousInProgressProcedure = 0;

    #endregion

    #endregion

    #region MonoBehaviour Methods

    /// <summary>
    /// Called every time the node is added to the scene
    /// </summary>
    public override void _Ready()
    {
        base._Ready();

        // Assert not null
        AssertionExceptionCustom.AssertNotNull(this, _currentProcedureIndexLabel);
        AssertionExceptionCustom.AssertNotNull(this, _currentProcedureLabel);

        AssertionExceptionCustom.AssertNotNull(this, _helpTextLabel);

        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _stateButtons);
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _moduleButtons);

        AssertionExceptionCustom.AssertNotNull(this, _startProcessButton);
        AssertionExceptionCustom.AssertNotNull(this, _restartProcessButton);

        // Initialize module buttonstates if they have not been set yet
        if (ModuleButtonStates == null)
        {
            // The states are static and survive this node being freed, so they are only created
            // once; later instances reuse them, which assumes the same number of module buttons.
            ModuleButtonStates = new bool[_moduleButtons.Length];
        }

        // Add listeners to the module buttons
        for (int i = 0; i < _moduleButtons.Length; i++)
        {
            // This restores each button from the saved state before listening, so the restore is
            // not written back as a change.
            _moduleButtons[i].SetState(ModuleButtonStates[i]);


            // Get the index of the button
            int index = i;

            // Subscribe to the button
            _moduleButtons[i].OnModuleButtonStateUpdated += (state) =>
            {
                // The lambda uses the copied index rather than i, because it runs after the loop
                // has finished.
                OnModuleButtonStateUpdated(index, state);
            };
        }

        // Add a listener to update the main panel view when pressed
        for (int i = 0; i < _stateButtons.Length; i++)
        {
            // Get the index of the button
            int index = i;

            // Subscribe to the button
            _stateButtons[i].Pressed += () =>
            {
                // The copied index is captured for the same reason as for the module buttons.
                OnProcedureButtonPressed(index);
            };
        }

        // Add a listener to the start process button
        _startProcessButton.Pressed += OnStartProcessButtonPressed;
        _restartProcessButton.Pressed += OnStartProcessButtonPressed;
        // External event subscriptions
        RequestHintTextChange += OnHintTextChangeRequested;
        ProcedureManager.OnCurrentProcedureChanged += OnProcedureChanged;

        // This runs after the subscription above, so the manager's re-notify reaches this
        // container and fills the view on load.
        ProcedureManager.RequestNotify?.Invoke();
        
        StateMachineProgressionManager.OnProgressionUpdated += OnProgressionUpdated;
        
        // These requests run after the progression subscription so the replies are received by
        // this instance.
        RequestHelpTextDistribution?.Invoke();
        StateMachineProgressionManager.RequestProgressionView?.Invoke();

        StateMachineTraverser.OnTraversalDone += OnTraversalDone;
    }
    
    /// <summary>
    /// Called when the node is removed from the scene tree
    /// </summary>
    public override void _ExitTree()
    {
        base._ExitTree();

        // The events are static, so they would keep calling into this node after removal unless
        // they are unsubscribed.
        RequestHintTextChange -= OnHintTextChangeRequested;
        ProcedureManager.OnCurrentProcedureChanged -= OnProcedureChanged;
        StateMachineProgressionManager.OnProgressionUpdated -= OnProgressionUpdated;
        StateMachineTraverser.OnTraversalDone -= OnTraversalDone;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Called when the start process button has been pressed
    /// </summary>
    private void OnStartProcessButtonPressed()
    {
        // Handle process button press
        AssertionExceptionCustom.AssertNotNull(this, StateMachineSelector.Singleton);
        // The 0-based page selected on the clipboard is passed on unchanged.
        StateMachineSelector.Singleton.RequestTransitionToState(_selectedProcedurePage);
    }

    /// <summary>
    /// Called when the procedure button is pressed
    /// </summary>
    /// <param name="index">The procedure index</param>
    private void OnProcedureButtonPressed(int index)
    {
        _selectedProcedurePage = index;

        AssertionExceptionCustom.AssertNotNull(this, ProcedureManager.Singleton);
        // Buttons are 0-based while ProcedureType values are 1-based, so button 0 shows procedure
        // 1, and 0 is left to mean that no procedure is shown.
        ProcedureManager.Singleton.CurrentlyShownProcedure = ((ProcedureManager.ProcedureType)index + 1);
        
        StartButtonView();
    }
    
    /// <summary>
    /// Called when traversal is done
    /// </summary>
    private void OnTraversalDone()
    {
        StartButtonView();
    }

    /// <summary>
    /// Called when module button state updated
    /// </summary>
    /// <param name="index">The index of the button table</param>
    /// <param name="state">The state of the button</param>
    private void OnModuleButtonStateUpdated(int index, bool state)
    {
        // Save the updated state
        if (ModuleButtonStates != null)
        {
            // The static array is shared between instances, so the state outlives this container.
            ModuleButtonStates[index] = state;
        }
    }

    /// <summary>
    /// Start button view interface
    /// </summary>
    private void StartButtonView()
    {
    }

    /// <summary>
    /// Procedure State Changed -> Update the button highlights and progress
    /// </summary>
    /// <param name="shownProcedure">The index of the shown procedure</param>
    /// <param name="inProgressProcedure">The index of the In-Progress procedure</param>
    private void OnProcedureChanged(int shownProcedure, int inProgressProcedure)
    {
        UpdateProcedureUI(shownProcedure, inProgressProcedure);
        // Hint text is only requested for the procedure in progress; any other shown procedure
        // gets the default hint.
        if (shownProcedure != inProgressProcedure)
        {
            _helpTextLabel.Text = _defaultHintText;
            return;
        }
        
        RequestHelpTextDistribution?.Invoke();
    }

    /// <summary>
    /// Update the procedure UI
    /// </summary>
    /// <param name="shownProcedure"></param>
    /// <param name="inProgressProcedure"></param>
    private void UpdateProcedureUI(int shownProcedure, int inProgressProcedure)
    {
        // The shown procedure is 1-based and 0 means none, so the page is only updated for a real
        // procedure; for example, procedure 3 gives page 2.
        if(shownProcedure > 0)
            _selectedProcedurePage = shownProcedure - 1;

        _previousInProgressProcedure = inProgressProcedure;
        
        // Handle button highlights
        foreach (var moduleButton in _moduleButtons)
        {
            // All highlights are cleared first, so only the shown procedure's buttons stay lit
            // afterwards.
            moduleButton.SetHighlight(false);
        }
        
        // Unhighlight procedure buttons as well as remove their progress
        foreach (var procedureButton in _stateButtons)
        {
            // The in-progress mark is cleared on every button and then set again below only for
            // the current one.
            procedureButton.SetHighlight(false);
            procedureButton.SetInProgress(false);
        }

        // Update the title labels
        _currentProcedureIndexLabel.Text = (shownProcedure < 10) ?
            $"OPGAVE 0{shownProcedure}" : $"OPGAVE {shownProcedure}";

        // The bounds check lets procedure numbers that have no button fall through to an empty
        // title rather than index out of range.
        if (shownProcedure > 0 && shownProcedure - 1 < _stateButtons.Length)
        {
            var selectedButton = _stateButtons[shownProcedure - 1];
            
            // Update procedure scenetree title
            selectedButton.SetHighlight(true);
            _currentProcedureLabel.Text = selectedButton.GetTitle();

            // Sort through sorted module buttons and activate matches in procedure
            foreach (var moduleButton in _moduleButtons)
            {
                moduleButton.TrySetHighlight(true, selectedButton);
            }
        }
        // Display if procedure is not selectable
        else
        {
            _currentProcedureLabel.Text = "";
        }

        // Set the button below the in-progress procedure to in progress.
        if (inProgressProcedure > 0 && inProgressProcedure - 1 < _stateButtons.Length)
        {
            // The in-progress number is 1-based like the shown one, so procedure n marks button
            // n-1.
            _stateButtons[inProgressProcedure - 1].SetInProgress(true);
        }

        // Start and restart are mutually exclusive, and both are hidden when no procedure is shown
        // (0).
        _startProcessButton.Visible = (shownProcedure > 0 &&
                                       (shownProcedure != inProgressProcedure));

        _restartProcessButton.Visible = (shownProcedure > 0 &&
                                         shownProcedure == inProgressProcedure);
    }
    
    /// <summary>
    /// Called when hint text change is requested
    /// </summary>
    /// <param name="helpText">The text which will be displayed</param>
    private void OnHintTextChangeRequested(string helpText)
    {
        _helpTextLabel.Text = helpText;

        // The previous in-progress procedure is passed as both shown and in-progress, so the view
        // jumps back to the running procedure and shows the restart button instead of the start
        // button.
        UpdateProcedureUI(_previousInProgressProcedure, _previousInProgressProcedure);
    }

    /// <summary>
    /// Called when the <see cref="StateMachine"/> Progression gets updated with the proper values
    /// </summary>
    /// <param name="procedureIndex"></param>
    /// <param name="normalizedProgression"></param>
    private void OnProgressionUpdated(int procedureIndex, float normalizedProgression)
    {
        // Here procedureIndex is used directly as a 0-based button index, unlike the 1-based
        // procedure numbers used elsewhere.
        _stateButtons[procedureIndex].SetProgress(normalizedProgression);
    }
    #endregion
}

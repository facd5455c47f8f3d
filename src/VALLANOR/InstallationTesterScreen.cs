/*
 * Holds the installation tester's sub-screens and exposes them to other code. It also sends
 * presses on their test-parameter panels to the server peer. _Ready checks the exported references
 * and gathers three panels into _testParamsPanels, subscribing to each. It then builds a
 * synchronizer over the Disabled state of those panels and of the Play and Calibrate buttons. The
 * synchronizer must come after the array is filled, because GetSynchronizableProperties reads it
 * when enumerated. IsScreenVisible maps a screen state to one sub-screen's visibility.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using System;
using System.Collections.Generic;
using Syvelio.Synchronisation;
using VALLANOR.VALLANOR.Tools.Installationtester;
using VALLANOR.VALLANOR.Tools.Installationtester.Screens;

namespace VALLANOR;

public partial class InstallationTesterScreen : Control, ISynchronizable
{
    /* Exports */

    [Export] private InstallationTesterSelectionScreen _selectionScreen;
    [Export] private InstallationTesterRCDtScreen _rcdScreen;
    [Export] private InstallationTesterZLoopScreen _zLoopScreen;
    [Export] private InstallationTesterZsScreen _zsScreen;
    [Export] private InstallationTesterUScreen _uScreen;
    [Export] private InstallationTesterRLavScreen _rLavScreen;
    [Export] private InstallationTesterR200Screen _r200Screen;
    [Export] private InstallationTesterRIsoScreen _rIsoScreen;
    [Export] private InstalllationTesterZLineScreen _zLineScreen;
    [Export] private Control _rcdtSequenceResultsScreen;

    /* Public Members */

    public InstallationTesterRCDtScreen RCDScreen => _rcdScreen;
    public InstallationTesterZLoopScreen ZLoopScreen => _zLoopScreen;
    public InstallationTesterZsScreen ZsScreen => _zsScreen;
    public InstallationTesterUScreen UScreen => _uScreen;

    public InstallationTesterRLavScreen RLavScreen => _rLavScreen;

    public InstallationTesterR200Screen R200Screen => _r200Screen;

    public InstallationTesterRIsoScreen RIsoScreen => _rIsoScreen;

    public InstalllationTesterZLineScreen ZLineScreen => _zLineScreen;

    public Control RCDtSequenceResultsScreen => _rcdtSequenceResultsScreen;

    public event Action TestParamsPanelPressed;

    [Export]
    public Godot.Button PlayButton;
    [Export]
    public Godot.Button CalibrateButton;
    
    /// <summary>
    /// Starts empty and is replaced in _Ready, so before _Ready only PlayButton and CalibrateButton
    /// would be yielded as synchronizable properties.
    /// </summary>
    private Godot.Collections.Array<Button> _testParamsPanels = new Godot.Collections.Array<Button>();
    public Godot.Collections.Array<Button> TestParamsPanels => _testParamsPanels;


    public System.Action OnBackButtonPressed;

    /* Lifecycle Methods */

    public override async void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull(this, _selectionScreen);

        AssertionExceptionCustom.AssertNotNull(this, _rcdScreen);
        AssertionExceptionCustom.AssertNotNull(this, _zLoopScreen);
        AssertionExceptionCustom.AssertNotNull(this, _zsScreen);
        AssertionExceptionCustom.AssertNotNull(this, _uScreen);
        AssertionExceptionCustom.AssertNotNull(this, _rLavScreen);
        AssertionExceptionCustom.AssertNotNull(this, _r200Screen);
        AssertionExceptionCustom.AssertNotNull(this, _rIsoScreen);
        AssertionExceptionCustom.AssertNotNull(this, PlayButton);
        AssertionExceptionCustom.AssertNotNull(this, CalibrateButton);

        // Only the RCD, ZLine and U screens contribute panels, in that order, which also sets the
        // order of their synchronized properties.
        _testParamsPanels = new Godot.Collections.Array<Button> { _rcdScreen.TestParamsPanel, _zLineScreen.TestParamsPanel, _uScreen.TestParamsPanel};
        foreach(Button button in _testParamsPanels)
        {
            // Presses go through an RPC instead of raising TestParamsPanelPressed directly, so
            // subscribers react on the server peer.
            button.Pressed += OnTestParamsPanelPressed;
        }

        /* Synchronization */
        SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
    }

    private void OnTestParamsPanelPressed()
    {
        // Peer id 1 is the server in Godot's multiplayer API; when the server itself presses,
        // CallLocal on the target runs it locally.
        RpcId(1, MethodName.InvokeTestParamsPanelPressedOnServer);
    }

    /// <summary>
    /// AnyPeer lets any client call this, and CallLocal covers a call made by the server on itself.
    /// The event therefore fires on the server, not on a client that pressed.
    /// </summary>
    [Godot.Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void InvokeTestParamsPanelPressedOnServer()
    {
        TestParamsPanelPressed?.Invoke();
    }

    /// <summary>
    /// This is a lazy iterator, so the panels it yields are those in _testParamsPanels when
    /// enumeration runs. Each property names BaseButton's Disabled on one button with the value
    /// false, panels first and then Play and Calibrate.
    /// </summary>
    public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
    {
        foreach(Button button in _testParamsPanels)
        {
            yield return new SynchronizableProperty(BaseButton.PropertyName.Disabled, false, button);
        }

        yield return new SynchronizableProperty(BaseButton.PropertyName.Disabled, false, PlayButton);
        yield return new SynchronizableProperty(BaseButton.PropertyName.Disabled, false, CalibrateButton);
    }

    /// <summary>
    /// Any state without a case here returns false, even if some screen for it is visible.
    /// </summary>
    public bool IsScreenVisible(InstallationTesterScreenState screenState)
    {
        switch (screenState)
        {
            case InstallationTesterScreenState.Rcd:
                return _rcdScreen.IsVisible();
            case InstallationTesterScreenState.U:
                return _uScreen.IsVisible();
            case InstallationTesterScreenState.Z:
                return _zsScreen.IsVisible();
            case InstallationTesterScreenState.ZLoop:
                return _zLoopScreen.IsVisible();
            case InstallationTesterScreenState.R200:
                return _r200Screen.IsVisible();
            case InstallationTesterScreenState.ZLineScreen:
                return _zLineScreen.IsVisible();
            case InstallationTesterScreenState.RIso:
                return _rIsoScreen.IsVisible();
            default:
                return false;
        }
    }
}

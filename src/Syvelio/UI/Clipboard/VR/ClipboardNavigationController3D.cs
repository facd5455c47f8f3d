/*
 * Connects the shared clipboard navigation logic to a 3D clipboard. The controller comes from the
 * exported Clipboard. Initialize shows the buttons for the current tab, and each button press runs
 * its action and then refreshes the buttons for whichever tab is current afterward.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.UI.Clipboard.Common;

namespace Syvelio.UI.Clipboard.VR;

public partial class ClipboardNavigationController3D : ClipboardNavigationController
{
    [Export]
    public Clipboard3D Clipboard = null;

    protected override ClipboardController ClipboardController => Clipboard.Controller;

    /// <summary>
    /// If there is no current tab, the buttons are left as they are.
    /// </summary>
    public override void Initialize()
    {
        TabContentContainer currentTab = Clipboard.Controller.GetCurrentTabContent();
        if (currentTab != null)
        {
            SetVisibleButtons(currentTab);
        }
    }

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, Clipboard);
    }

    protected override void OnNavigationButtonPressed(ClipboardNavigationButtonType clipboardNavigationButtonType)
    {
        PerformButtonAction(Clipboard.Controller, clipboardNavigationButtonType);

        // The tab is read again after the action, because the action may have changed which tab is
        // current.
        TabContentContainer currentTab = Clipboard.Controller.GetCurrentTabContent();
        if (currentTab != null)
        {
            SetVisibleButtons(currentTab, clipboardNavigationButtonType);
        }
    }
}

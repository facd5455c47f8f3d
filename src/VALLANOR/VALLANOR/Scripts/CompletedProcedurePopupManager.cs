/*
 * Shows a completion popup for a finished procedure whenever any code invokes the static
 * OnDisplayPopupRequested action with a procedure type. DisplayPopup builds Danish text from the
 * finished procedure's title plus either the next enum member's title or a fixed message. It then
 * shows the popup and sets this manager as the player service's mouse-visible request. When the
 * popup hides, that request is cleared only if this manager still holds it. The continue button
 * opens the in-game menu and sends the clipboard controller to index 0.
 */
using System;
using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.Common;
using Syvelio.UI.Clipboard.Common;
using Syvelio.UI.Clipboard.PC;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts;

[GlobalClass]
public partial class CompletedProcedurePopupManager : Node
{
    [Export] private VALLANORPopup _popup;

    private readonly ILocalPlayerService _localPlayerService = AppServiceLocator.Get<ILocalPlayerService>();
    
    /// <summary>
    /// Static, so callers need no reference to the node; the instance subscribes in _Ready and
    /// unsubscribes in _ExitTree.
    /// </summary>
    public static Action<ProcedureManager.ProcedureType> OnDisplayPopupRequested;

    public override void _Ready()
    {
        base._Ready();

        Syvelio.Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this, _popup);

        OnDisplayPopupRequested += DisplayPopup;
        _popup.VisibilityChanged += OnPopupVisibilityChanged;
        _popup.OnContinueButtonPressed += OnContinueButtonPressed;
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        
        // The static delegate would otherwise keep holding a reference to this node after it
        // leaves the tree and would keep calling DisplayPopup on it.
        OnDisplayPopupRequested-= DisplayPopup;
    }

    private void DisplayPopup(ProcedureManager.ProcedureType procedureType)
    {
        var procedureTitle = GetProcedureTitle(procedureType);

        // The next procedure is the member whose integer value is one higher; if value + 1 is not
        // below the member count (for example 11 + 1 with 12 members), the next title is empty.
        var nextProcedureTitle =
            (int)procedureType + 1 < Enum.GetValues(typeof(ProcedureManager.ProcedureType)).Length
                ? GetProcedureTitle((ProcedureManager.ProcedureType)((int)procedureType + 1))
                : "";
        // Two procedures get fixed text instead of the next title: BrudPåBeskyttelsesleder ends
        // with praise, and RCDTestAfLadestander names the next module rather than a single task.
        var body =
            procedureType == ProcedureManager.ProcedureType.BrudPåBeskyttelsesleder ? "Godt arbejde!" : 
            procedureType == ProcedureManager.ProcedureType.RCDTestAfLadestander ? // When test is done, display modul title as next
                "Næste modul er Fejlsøgning."
            : $"Næste opgave er: {nextProcedureTitle}.";
            
        var text = $"Du har gennemført: {procedureTitle}.\n{body}";
        
        _popup.SetText(text);
        _popup.Show();
        // OnPopupVisibilityChanged clears this request once the popup is hidden again.
        _localPlayerService.CurrentMouseModeVisibleRequest = this;
    }

    private static string GetProcedureTitle(ProcedureManager.ProcedureType procedureType)
    {
        // None maps to an empty string, and any unlisted value throws ArgumentOutOfRangeException,
        // including a value reached through the next-procedure lookup.
        return procedureType switch
        {
            ProcedureManager.ProcedureType.None => "",
            ProcedureManager.ProcedureType.BeskyttelseslederesKontinuitet => "Test - Beskyttelseslederes kontinuitet",
            ProcedureManager.ProcedureType.Isolationstest => "Test - Isolationstest",
            ProcedureManager.ProcedureType.Polaritet => "Test - Polaritet",
            ProcedureManager.ProcedureType.RCDTest => "Test - RCDTest",
            ProcedureManager.ProcedureType.OvergangsmodstandTilNeutralJord =>
                "Test - Overgangsmodstand til neutral jord",
            ProcedureManager.ProcedureType.Kortslutningsniveau => "Test - Kortslutningsniveau",
            ProcedureManager.ProcedureType.Fasefølge => "Test - Fasefølge",
            ProcedureManager.ProcedureType.RCDTestAfLadestander => "Test - RCD test af ladestander",
            ProcedureManager.ProcedureType.KortlægInstallation => "Fejlsøgning - Kortlæg installation",
            ProcedureManager.ProcedureType.Kortslutning => "Fejlsøgning - Kortslutning",
            ProcedureManager.ProcedureType.BrudPåBeskyttelsesleder => "Fejlsøgning - Afledning til jord",
            _ => throw new ArgumentOutOfRangeException(nameof(procedureType), procedureType, null)
        };
    }   

    private void OnPopupVisibilityChanged()
    {
        // The ownership check stops this manager from clearing a request that another object set
        // after the popup was shown.
        if (!_popup.IsVisible() && _localPlayerService.CurrentMouseModeVisibleRequest == this)
        {
            _localPlayerService.CurrentMouseModeVisibleRequest = null;
        }
    }

    private void OnContinueButtonPressed()
    {
        // Both lookups search the whole tree recursively from the root and use the first match
        // only.
        HierarchyUtils.GetChildrenOfType<Syvelio.Player.PC.LocalPcPlayerInput>(GetTree().Root, true)[0]
            .SetInGameMenuVisible(true, false);
        HierarchyUtils.GetChildrenOfType<Clipboard2D>(GetTree().Root, true)[0]
            .Controller.GotoIndex(0);
    }
}

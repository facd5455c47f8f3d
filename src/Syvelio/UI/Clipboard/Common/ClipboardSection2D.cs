/*
 * Control that holds a set of pages and shows one at a time. On ready it uses the exported pages
 * or, when none are set, its Control children. It wraps them in an ItemNavigator whose callbacks
 * make the active page visible and hide the rest.
 */
using System.Collections.Generic;
using Godot;
using Syvelio.Foundation.Observability;
using Syvelio.Utilities;

namespace Syvelio.UI.Clipboard.Common;

/// <summary>
/// Represents a 2D section within the clipboard with multiple pages.
/// </summary>
[GlobalClass]
public partial class ClipboardSection2D : Control
{
    [Export] private Control[] _pages = [];
    public IItemNavigator<Control> Pages { get; private set; }

    public override void _Ready()
    {
        SetupPages();
    }

    private void SetupPages()
    {
        // Get children of type Control if no pages were set.
        if (_pages.Length < 1)
        {
            Log.Write(
                "No clipboard pages were set for the section, finding them in children.",
                LogLevel.Debug,
                LogContext.None
            );
            
            _pages = HierarchyUtils.GetChildrenOfType<Control>(this);
        }
        
        Pages = new ItemNavigator<Control>(
            _pages,
            control => control.Visible = true,
            control => control.Visible = false
        );
    }
    
    /// <summary>
    /// Replaces the pages and builds a new navigator, which starts again at the first page.
    /// </summary>
    protected void SetupPages(List<Control> pages)
    {
        _pages = pages.ToArray();
        SetupPages();
    }
}

/*
 * Holds clipboard sections and exposes an ItemNavigator over them. Its callbacks show a section by
 * setting Visible to true and hide it by setting Visible to false.
 */
namespace Syvelio.UI.Clipboard.Common;

using Foundation.Observability;
using Godot;
using System;
using Utilities;

[GlobalClass]
public partial class TabContentContainer : AspectRatioContainer
{
    [Export]
    protected ClipboardSection2D[] _sections = Array.Empty<ClipboardSection2D>();

    public virtual bool ShowSectionNavigation { get; protected set; } = true;
    public IItemNavigator<ClipboardSection2D> Sections { get; private set; }

    public override void _Ready()
    {
        // An empty export falls back to the ClipboardSection2D children that HierarchyUtils finds.
        // Sections stays null until _Ready runs.
        if(_sections.Length < 1)
        {
            Log.Write("No clipboard sections were set, finding them in children.", LogLevel.Debug, context: LogContext.None);
            _sections = HierarchyUtils.GetChildrenOfType<ClipboardSection2D>(this);
        }

        Sections = new ItemNavigator<ClipboardSection2D>(_sections,
            control => control.Visible = true,
            control => control.Visible = false);
    }
}

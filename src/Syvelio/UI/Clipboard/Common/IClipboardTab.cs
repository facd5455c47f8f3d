/*
 * Declares a clipboard tab with a nested button-type enum, a PackedScene for its content, a
 * selection setter and a pressed event that carries the tab.
 */
using System;
using Godot;

namespace Syvelio.UI.Clipboard.Common;

public interface IClipboardTab
{
    public enum TabButtonType
    {
        Default,
        PrimaryMap
    }
    
    public PackedScene TabContent { get; }
    TabButtonType TabType { get; set; }
    void SetSelected(bool selected);
    event EventHandler<IClipboardTab> OnPressed;
}

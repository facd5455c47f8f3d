using Godot;

namespace Syvelio.UI.Clipboard.Common;

/// <summary>
/// Configuration for a clipboard tab, including its name, icon, and content.
/// </summary>
[GlobalClass]
public partial class ClipboardTabConfig : Resource
{
    [Export] public required string TabName;
    [Export] public Texture2D Icon;
    [Export] public required PackedScene TabContent;
    /// <summary>
    /// TabName, TabContent and TabType are required when the config is built in code; Icon may stay
    /// null.
    /// </summary>
    [Export] public required IClipboardTab.TabButtonType TabType;
}

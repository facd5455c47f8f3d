using Godot;


using Syvelio.Foundation.Debug;
using Syvelio.UI.Clipboard.Common;

namespace Syvelio.UI.Clipboard.VR;

/// <summary>
/// Uses the generic ClipboardContent2D to show clipboard content in 3D space.
/// </summary>
[GlobalClass]
public partial class ClipboardContent3D : Node3D, IClipboardContent
{
    [Export] private ClipboardContent2D _content;
    
    public override void _Ready()
    {
        base._Ready();
        
        // Checked once here so SetAlpha and SetContent can forward to _content without null
        // checks.
        AssertionExceptionCustom.AssertNotNull(this, _content);
    }

    public void SetAlpha(float alpha)
    {
        _content.SetAlpha(alpha);
    }

    public void SetContent(Control content)
    {
        _content.SetContent(content);    
    }
}

/*
 * A Godot control for one conversation line: SetText fills the label, and Setup shows or hides the
 * spacer, right-aligning the label when the spacer is shown.
 */
using VALLANOR.VALLANOR.Scripts.Helper;
using Godot;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class AIMesterConversationElement : Control
{
    [Export] private Label _label;
    [Export] private Control _space;
    
    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _label);
        AssertionExceptionCustom.AssertNotNull(this, _space);
    }

    public void SetText(string text)
    {
        _label.Text = text;
    }

    public void Setup(bool enableSpace)
    {
        _space.SetVisible(enableSpace);
        // Alignment is only changed when the spacer is enabled, so passing false keeps whatever
        // alignment the label already has.
        if (enableSpace)
        {
            _label.HorizontalAlignment = HorizontalAlignment.Right;
        }
    }
}

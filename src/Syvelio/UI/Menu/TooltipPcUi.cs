/*
 * Shows an ITooltipData message in a label, with its optional texture displayed beside it or
 * hidden when absent.
 */
using System.Diagnostics.CodeAnalysis;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Tooltips;

namespace Syvelio.UI.Menu;

public partial class TooltipPcUi : Control
{
    [Export] private Label? _label;
    [Export] private TextureRect? _textureRect;
    public override void _Ready()
    {
        AssertionExceptionCustom.AssertNotNull( this, _label );
        AssertionExceptionCustom.AssertNotNull( this, _textureRect );
    }
    
    public void UpdateTooltip( ITooltipData? data )
    {
        // Null data leaves the tooltip exactly as it was.
        if ( data == null ) return;
        
        var message = data.Message;
        
        var texture = data.OptionalTexture;
        if ( texture != null )
        {
            _textureRect!.Texture = texture;
            
            _textureRect.Show();

            _label!.Text = message;
            
            return;
        }

        // Without a texture the image is hidden, so a texture from an earlier tooltip does not
        // linger.
        _textureRect!.Hide();
        _label!.Text = message;
        
    }
}

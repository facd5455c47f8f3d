using Godot;
using Godot.Bridge;

using Syvelio.Foundation.Debug;
using Syvelio.Interaction;
using Syvelio.Interaction.Tooltips;
using Syvelio.Player.PC;

namespace Syvelio.UI.Menu;

public partial class HoverTooltipPcUi : Control
{
	private static readonly Vector2 CursorOffset = new(16, 16);
	private const float ReticleYOffset = 40;
	
	[Export] private LocalPcPlayerInput _input;
	[Export] private Vector2 _referenceResolution;
	
	[Export] private TooltipPcUi _tooltip;

	private ITooltipData _lastHoverTooltip;
	
	
	public override void _Ready()
	{
		AssertionExceptionCustom.AssertNotNull(this, _input);
		AssertionExceptionCustom.AssertNotNull(this, _tooltip);
		
		// Starts with empty data so the tooltip is cleared and, since data is null, no rescale
		// runs before anything is hovered.
		SetTooltipDataAndUpdate(null);
	}

	public override void _Process(double delta)
	{
		// Reference comparison, so the tooltip is rebuilt only when the hovered data object
		// changes, not every frame.
		ITooltipData hoverTooltip = _input.DesiredHoverTooltip;
		if (hoverTooltip != _lastHoverTooltip)
		{
			_lastHoverTooltip = hoverTooltip;
			SetTooltipDataAndUpdate(hoverTooltip);
		}
		
		// Handle visibility
		UiScaleHelper.SmoothScaleAndSetVisible(_tooltip, hoverTooltip != null, (float) delta);

		// The layout is reapplied every frame, so switching mouse mode moves the tooltip
		// immediately.
		if (DisplayServer.MouseGetMode() == DisplayServer.MouseMode.Captured)
		{
			// Make the tooltip stick UNDER the center of the screen, because right now the player is using the gameplay crosshair.
			_tooltip.SetAnchorsAndOffsetsPreset(LayoutPreset.Center); // Anchor it to the center
			// Both offsets shift by the same amount after the preset resets them, so the size is
			// kept and the box moves 40 pixels down.
			_tooltip.OffsetTop += ReticleYOffset; // Prevent overlap with the crosshair they're using for gameplay
			_tooltip.OffsetBottom += ReticleYOffset;
		}
		else
		{
			// Make the tooltip stick to the cursor, because right now the player is using the mouse cursor. 
			_tooltip.SetAnchorsPreset(LayoutPreset.TopLeft, false); // Unanchor the tooltip
			_tooltip.GlobalPosition = GetGlobalMousePosition() + CursorOffset; // Ensure that it's sticking to the cursor because it's unperceivable to the player (not visible with the cursor positioned over it) if we don't force it to update its position like this
		}
	}
	
	public void SetTooltipDataAndUpdate(ITooltipData data)
	{
		_tooltip.UpdateTooltip(data);
		
		// Rescale
		if (data != null)
			UiScaleHelper.ScaleControlToMatchReferenceScreenResolution(this, _referenceResolution);
	}
}

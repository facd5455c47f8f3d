/*
 * Each frame, reads the tooltip set that the PC player input wants shown and drives three key
 * tooltips in a container. When there is no set, or all three entries are empty, the container is
 * scaled and hidden through UiScaleHelper. Otherwise the container is shown, this control is
 * rescaled against a reference resolution, and each tooltip is refreshed and made visible only if
 * its own entry has data.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Player.PC;

namespace Syvelio.UI.Menu;

public partial class ActionTooltipsPcUi : Control
{
    [Export]
    private Vector2 _referenceResolution;
    
    [Export]
    private LocalPcPlayerInput _input;
    
    [Export]
    private TooltipPcUi _pcPrimaryInteractionTooltip;
    
    [Export]
    private TooltipPcUi _pcQKeyTooltip;
    
    [Export]
    private TooltipPcUi _pcEscapeKeyTooltip;
    
    [Export]
    private Control _containerToScale;

    public override void _Ready()
    {
        this.AssertNotNull(_input);
        this.AssertNotNull(_pcPrimaryInteractionTooltip);
        this.AssertNotNull(_pcQKeyTooltip);
        this.AssertNotNull(_pcEscapeKeyTooltip);
        this.AssertNotNull(_containerToScale);
    }

    public override void _Process(double delta)
    {
        var actionTooltips = _input.DesiredActionTooltips;
        // Hidden when the set itself is null or when the primary, Q and Escape entries are all
        // null.
        bool shouldHide = actionTooltips == null ||
                          (actionTooltips.PcPrimaryInteraction == null &&
                           actionTooltips.PcQKey == null &&
                           actionTooltips.PcEscapeKey == null);
        if (shouldHide)
        {
            UiScaleHelper.SmoothScaleAndSetVisible(_containerToScale, false, (float)delta);
            return;
        }

        UiScaleHelper.SmoothScaleAndSetVisible(_containerToScale, true, (float)delta);
        // Uses the exported _referenceResolution to size this control for the current screen.
        UiScaleHelper.ScaleControlToMatchReferenceScreenResolution(this, _referenceResolution);
        UpdateTooltip(_pcPrimaryInteractionTooltip, _input.DesiredActionTooltips?.PcPrimaryInteraction);
        UpdateTooltip(_pcQKeyTooltip, _input.DesiredActionTooltips?.PcQKey);
        UpdateTooltip(_pcEscapeKeyTooltip, _input.DesiredActionTooltips?.PcEscapeKey);
    }

    private static void UpdateTooltip(TooltipPcUi tooltipUi, Interaction.Tooltips.ITooltipData data)
    {
        tooltipUi.UpdateTooltip(data);
        // Each tooltip toggles on its own, so a shown container can hold a subset, e.g. only the
        // Escape hint when the other two entries are null.
        tooltipUi.Visible = !(data == null);
    }
}

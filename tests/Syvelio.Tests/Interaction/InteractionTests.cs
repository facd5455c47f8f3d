/*
 * Checks three pieces of interaction logic with no engine running. A chain of tooltip layers takes
 * each key from the first layer that has a non-null value. InputActionTypes flags match on any
 * shared bit. The placement distance grows with the held object's size.
 */
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Drivers.Kit;
using Syvelio.Interaction.Tooltips;
using Xunit;

namespace Syvelio.Tests.Interaction;

public class InteractionTests
{
    /// <summary>Plain text tooltip; TranslatedTooltipData needs the engine's TranslationServer.</summary>
    private record Tip(string Message) : ITooltipData
    {
        public Texture2D OptionalTexture => null!;
    }

    [Fact]
    public void PcTooltipChainTakesEachKeyFromTheFirstLayerThatHasIt()
    {
        // Built as LocalPcPlayerInput does: manipulation, then carry, then drive, then movement.
        var grab = new Tip("grab");
        var drop = new Tip("drop");
        var leave = new Tip("leave");
        // Carry has no Escape tooltip, so that key must fall through to movement's "leave".
        var carry = new SimpleActionTooltips(grab, drop, null!);
        var movement = new SimpleActionTooltips(new Tip("walk"), new Tip("menu"), leave);
        // Null layers are skipped: outer null, then carry, then another null, then movement.
        IActionTooltips chain = new ActionTooltipsWithFallback(null,
            new ActionTooltipsWithFallback(carry, new ActionTooltipsWithFallback(null, movement)));

        Assert.Same(grab, chain.PcPrimaryInteraction);
        Assert.Same(drop, chain.PcQKey);
        Assert.Same(leave, chain.PcEscapeKey);

        // A layer whose values are all null, with no fallback, yields null rather than throwing.
        IActionTooltips none = new ActionTooltipsWithFallback(new SimpleActionTooltips(null!, null!, null!), null);
        Assert.Null(none.PcPrimaryInteraction);
        Assert.Null(none.PcEscapeKey);
    }

    [Fact]
    public void TriggerableActivationButtonsMatchAnySharedFlagOnly()
    {
        // Triggerable's default: VR A/X click or PC primary.
        const InputActionTypes buttons = InputActionTypes.VrAXClick | InputActionTypes.PcPrimary;

        // HasAny is true when the two sets share at least one flag. VrAXTouch shares none with
        // buttons, and None shares nothing with any set.
        Assert.True(InputActionTypes.PcPrimary.HasAny(buttons));
        Assert.True((InputActionTypes.VrAXClick | InputActionTypes.VrGripClick).HasAny(buttons));
        Assert.False(InputActionTypes.VrAXTouch.HasAny(buttons));
        Assert.False(InputActionTypes.PcPrimary.HasAny(InputActionTypes.None));
    }

    [Fact]
    public void PlacementDistanceIsHalfAUnitPlusTwiceTheHeldObjectsSize()
    {
        // 0.5 + 2 × 0 = 0.5, and 0.5 + 2 × 0.25 = 1, compared to five decimal places.
        Assert.Equal(0.5f, PlacementTarget.ComputeDistanceForSize(0f), 5);
        Assert.Equal(1f, PlacementTarget.ComputeDistanceForSize(0.25f), 5);
    }
}

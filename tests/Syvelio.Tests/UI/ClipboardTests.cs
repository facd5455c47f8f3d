/*
 * Checks ItemNavigator, a cursor over a list of items that calls one callback when an item becomes
 * current and another when it stops being current. Each test builds a navigator through a helper
 * that writes those calls into a shared log. It then compares the log with the expected sequence
 * of on and off events.
 */
using System.Collections.Generic;
using Syvelio.Foundation.Debug;
using Syvelio.UI.Clipboard.Common;
using Xunit;

namespace Syvelio.Tests.UI;

public class ClipboardTests
{
    private readonly List<string> _log = new();

    /// <summary>
    /// Prefixes each callback with on or off, so the log shows which callback fired and in what
    /// order.
    /// </summary>
    private ItemNavigator<string> Navigator(params string[] items) =>
        new(items, item => _log.Add("on " + item), item => _log.Add("off " + item));

    [Fact]
    public void NavigatorStartsOnTheFirstItemAndMovesOffTheOldItemBeforeOntoTheNew()
    {
        var navigator = Navigator("a", "b", "c");
        // Construction already fires callbacks: the first item is switched on and every other item
        // off, so the log is cleared before the moves are tested.
        Assert.Equal(new[] { "on a", "off b", "off c" }, _log);

        _log.Clear();
        Assert.True(navigator.TryGoNextItem(out var item));
        Assert.Equal("b", item);
        Assert.True(navigator.TryGoToIndex(2, out _));
        // Each move switches the old item off before switching the new one on: a to b, then b to
        // c.
        Assert.Equal(new[] { "off a", "on b", "off b", "on c" }, _log);
        Assert.False(navigator.HasNext());
        // Reading the previous item returns b without moving, so the index stays at 2.
        Assert.True(navigator.TryGetPreviousItem(out var previous));
        Assert.Equal("b", previous);
        Assert.Equal(2, navigator.CurrentIndex);
    }

    [Fact]
    public void NavigatorIgnoresIndicesOutOfRangeAndTreatsNullSlotsAsAbsent()
    {
        var navigator = Navigator("a", null!, "c");
        _log.Clear();

        // At index 0 there is no previous item, and index 3 is past the end of three items; both
        // calls fail without moving or firing callbacks.
        Assert.False(navigator.TryGoPreviousItem(out _));
        Assert.False(navigator.TryGoToIndex(3, out _));
        Assert.Equal(0, navigator.CurrentIndex);
        Assert.Empty(_log);

        // Moving onto the null slot still advances the index to 1 and switches a off, but it
        // reports failure and fires no on callback for the empty slot.
        Assert.False(navigator.TryGoNextItem(out _));
        Assert.Equal(1, navigator.CurrentIndex);
        Assert.Equal(new[] { "off a" }, _log);
        Assert.False(navigator.TryGetCurrentItem(out _));
        // A null list is rejected by a debug assertion rather than by an argument exception.
        Assert.Throws<AssertionException>(() => new ItemNavigator<string>(null!));
    }

    [Fact]
    public void AppendedItemsAreNavigatedToOnlyWhenAsked()
    {
        var navigator = Navigator("a");

        // With goToItem false the item is only added; the default also moves onto it and switches
        // it on.
        navigator.AppendItem("b", goToItem: false);
        Assert.Equal(0, navigator.CurrentIndex);
        Assert.True(navigator.AppendItem("c"));
        Assert.Equal(2, navigator.CurrentIndex);
        Assert.Equal(3, navigator.ItemCount);
        Assert.Equal("on c", _log[^1]);
    }
}

/*
 * Declares index-based navigation over items of type T: the current position and item count,
 * TryGet lookups, TryGo moves, index checks and appending.
 */
using System.Diagnostics.CodeAnalysis;

namespace Syvelio.UI.Clipboard.Common;

public interface IItemNavigator<T>
{
    int CurrentIndex { get; }
    int ItemCount { get; }
    /// <summary>
    /// Only this out parameter is marked NotNullWhen(true), so nullable analysis treats item as
    /// non-null after a true result; MaybeNullWhen(false) on the others allows default after a
    /// false result.
    /// </summary>
    bool TryGetIndexItem(int index, [NotNullWhen(true)] out T item);
    bool TryGetCurrentItem([MaybeNullWhen(false)] out T item);
    bool TryGetNextItem([MaybeNullWhen(false)] out T item);
    bool TryGetPreviousItem([MaybeNullWhen(false)] out T item);
    bool HasNext();
    bool TryGoNextItem([MaybeNullWhen(false)] out T item);
    bool HasPrevious();
    bool TryGoPreviousItem([MaybeNullWhen(false)] out T item);
    bool HasIndex(int index);
    bool TryGoToIndex(int index, [MaybeNullWhen(false)] out T item);
    bool AppendItem(T item, bool goToItem = true);
}

/*
 * Keeps an array of items and a current index starting at zero. It calls an optional activation
 * callback for the current item and a deactivation callback for the rest. Try methods check bounds
 * and treat null entries as missing. The TryGet forms only read, while the TryGo forms and
 * AppendItem move the index, deactivating the old item before activating the new one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI.Clipboard.Common;

public class ItemNavigator<T> : IItemNavigator<T>
{
    private T[] _items;
    public int CurrentIndex { get; private set; }
    public int ItemCount => _items.Length;
    private readonly Action<T> _onItemActivated;
    private readonly Action<T> _onItemDeactivated;

    public ItemNavigator(T[] items, Action<T> onItemActivated = null, Action<T> onItemDeactivated = null)
    {
        _items = items ?? 
                 throw new AssertionException("Items array should not be null.");
        _onItemActivated = onItemActivated;
        _onItemDeactivated = onItemDeactivated;
        
        InitializeItems();
    }

    /// <summary>
    /// Runs once from the constructor so every item starts in a known shown or hidden state, and an
    /// empty array triggers no callback.
    /// </summary>
    private void InitializeItems()
    {
        for (var i = 0; i < _items.Length; i++)
        {
            if (i == CurrentIndex)
            {
                _onItemActivated?.Invoke(_items[i]);
            }
            else
            {
                _onItemDeactivated?.Invoke(_items[i]);
            }
        }
    }

    public bool TryGetIndexItem(int index, [NotNullWhen(true)] out T item)
    {
        if (index >= 0 && index < _items.Length)
        {
            var currentItem = _items[index];

            // A null entry inside the range is reported as missing, just like an index out of
            // range.
            if (currentItem != null)
            {
                item = currentItem;
                return true;
            }
        }
        item = default;
        return false;
    }
    
    public bool TryGetCurrentItem([MaybeNullWhen(false)] out T item)
    {
        return TryGetIndexItem(CurrentIndex, out item);
    }

    public bool TryGetNextItem([MaybeNullWhen(false)] out T item)
    {
        return TryGetIndexItem(CurrentIndex + 1, out item);
    }

    public bool TryGetPreviousItem([MaybeNullWhen(false)] out T item)
    {
        return TryGetIndexItem(CurrentIndex - 1, out item);
    }

    public bool HasIndex(int index)
    {
        return index < _items.Length && index >= 0;
    }
    
    public bool HasNext()
    {
        return CurrentIndex + 1 < _items.Length;
    }
    
    public bool TryGoNextItem([MaybeNullWhen(false)] out T item)
    {
        return TryGoToIndex(CurrentIndex + 1, out item);
    }

    public bool HasPrevious()
    {
        return CurrentIndex - 1 >= 0;
    }
    
    public bool TryGoPreviousItem([MaybeNullWhen(false)] out T item)
    {
        return TryGoToIndex(CurrentIndex - 1, out item);
    }

    public bool TryGoToIndex(int index, [MaybeNullWhen(false)] out T item)
    {
        if (index >= 0 && index < _items.Length)
        {
            if (TryGetCurrentItem(out var prevItem))
            {
                _onItemDeactivated?.Invoke(prevItem);
            }

            // The index moves as soon as the range check passes, even if the new slot then holds
            // null and false is returned.
            CurrentIndex = index;

            if (TryGetCurrentItem(out item))
            {
                _onItemActivated?.Invoke(item);
                return true;
            }
        }
        item = default;
        return false;
    }

    /// <summary>
    /// Appends a new item to the list
    /// </summary>
    /// <param name="goToItem">goToItem set to true will navigate to the appended item</param>
    public bool AppendItem(T item, bool goToItem = true)
    {
        // Each append builds a new array rather than growing the old one.
        _items = _items.Append(item).ToArray();
        
        // With three items and index 0, appending makes four items, deactivates item 0 and
        // activates the new one at index 3. With goToItem false the index stays and true is
        // returned.
        if (goToItem && !TryGoToIndex(ItemCount - 1, out _))
        {
            return false;
        }
        
        return true;
    }
}

/*
 * Renumbers a list after moving one item to a new position, shifting the others to close the gap.
 */
namespace AppFrm.Core.Helpers;

/// <summary>
/// Extension methods for lists
/// </summary>
public static class OrderingHelper
{
    public static void Reorder<T>(this IEnumerable<T> items
        , int itemToReorderId
        , int newOrder
        , Func<T, int> idSelectorFunc
        , Func<T, int> orderSelectorFunc
        , Action<T, int> orderWriterAction
        , bool zeroBased = false)
    {
        var i = 1;
        if (zeroBased) i = 0;
        var lItems = items.OrderBy(orderSelectorFunc).ToList();
        // Out-of-range targets are clamped to the last position: Count - 1 when zero-based, Count
        // otherwise.
        newOrder = zeroBased
            ? Math.Min(newOrder, lItems.Count - 1)
            : Math.Min(newOrder, lItems.Count);
        foreach (var item in lItems)
        {
            var itemId = idSelectorFunc(item);
            if (itemId == itemToReorderId)
            {
                orderWriterAction(item, newOrder);
            }
            else
            {
                // The target slot is skipped for the other items. For A1 B2 C3 D4 with D moved to
                // 2, A stays 1, B skips to 3, C gets 4, and D gets 2.
                if (i == newOrder)
                    i++;

                orderWriterAction(item, i);
                i++;
            }
        }
    }
}

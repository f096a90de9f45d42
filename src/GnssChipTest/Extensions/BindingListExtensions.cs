using System.ComponentModel;

namespace GnssChipTest.Extensions;

internal static class BindingListExtensions
{
    /// <summary>
    /// Inserts the items at the index, keeping their order.
    /// </summary>
    public static void InsertRange<T>(this BindingList<T> list, int index, IEnumerable<T> items)
    {
        foreach (var item in items)
            list.Insert(index++, item);
    }
}

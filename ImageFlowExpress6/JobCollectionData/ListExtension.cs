using System.Collections;

namespace ImageFlowExpress6.JobCollectionData;

public static class ListExtension
{
    /// <summary>
    /// Sorts in place using IComparable on the elements, moving one item at a time so an observable
    /// list reports each move. There are O(n²) comparisons.
    /// </summary>
    public static void BubbleSort(this IList o)
    {
        for (var i = o.Count - 1; i >= 0; i--)
        {
            for (var j = 1; j <= i; j++)
            {
                var o1 = o[j - 1];
                var o2 = o[j];
                // A null left element is never moved. Any non-null element must implement
                // IComparable, or the cast throws.
                if (o1 != null && ((IComparable)o1).CompareTo(o2) > 0)
                {
                    o.Remove(o1);
                    o.Insert(j, o1);
                }
            }
        }
    }
}

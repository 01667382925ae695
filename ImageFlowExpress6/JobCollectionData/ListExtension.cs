/*
 * Sorts any non-generic IList in place by its elements' IComparable order.
 */
using System.Collections;

namespace ImageFlowExpress6.JobCollectionData;

public static class ListExtension
{
    public static void BubbleSort(this IList list)
    {
        for (var i = list.Count - 1; i >= 0; i--)
        {
            for (var j = 1; j <= i; j++)
            {
                var left = list[j - 1];
                var right = list[j];
                if (left != null && ((IComparable)left).CompareTo(right) > 0)
                {
                    // Removing left shifts right into slot j-1, then inserting at j swaps them:
                    // [3,1,2] becomes [1,3,2], then [1,2,3].
                    list.Remove(left);
                    list.Insert(j, left);
                }
            }
        }
    }
}

/*
 * Overrides the BindingList sort hooks so that a bound grid can reorder the list in place by one
 * property's values. A single Reset change then tells bound views to redraw. RemoveSortCore only
 * clears the sort state; it does not restore the earlier order.
 */
using System.ComponentModel;

namespace ImageFlowExpress6.Views;

/// <summary>
/// A binding list that a data grid can sort by clicking a column header.
/// </summary>
public class SortableBindingList<T> : BindingList<T>
{
    private bool _isSorted;
    private ListSortDirection _sortDirection;
    private PropertyDescriptor? _sortProperty;

    protected override bool SupportsSortingCore => true;
    protected override bool IsSortedCore => _isSorted;
    protected override ListSortDirection SortDirectionCore => _sortDirection;
    protected override PropertyDescriptor? SortPropertyCore => _sortProperty;

    protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
    {
        // OrderBy is stable, so items with equal values keep their current relative order.
        var sorted = direction == ListSortDirection.Ascending
            ? Items.OrderBy(p => prop.GetValue(p)).ToList()
            : Items.OrderByDescending(p => prop.GetValue(p)).ToList();
        // Items is the inner list, so refilling it raises no per-item events, and the single Reset
        // below covers the whole change.
        Items.Clear();
        foreach (var item in sorted)
        {
            Items.Add(item);
        }

        _sortProperty = prop;
        _sortDirection = direction;
        _isSorted = true;
        OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    protected override void RemoveSortCore()
    {
        _isSorted = false;
        _sortProperty = null;
    }
}

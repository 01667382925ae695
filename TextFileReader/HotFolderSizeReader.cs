/*
 * Builds a size-based order from one folder. Each .jpg directly inside it whose size
 * FileDetails.GetSize can read becomes a print with that size, quantity and creation time. The
 * prints are then sorted by the configured date or name order.
 */
using IfCommonData.TextClasses;
using Serilog;

namespace TextFileReader;

using IfCommonData;
using IfCommonData.Enums;

public class HotFolderSizeReader
{
    private Serilog.ILogger _messageLog;
    private HotfolderSort _hotfolderSort;
    
    public HotFolderSizeReader(HotfolderSort hotfolderSort, ILogger messageLog)
    {
        _hotfolderSort = hotfolderSort;
        _messageLog = messageLog;
    }
    public HotFolderSizeOrder GetOrder(string minilabInputWorkingFilename)
    {
        var folder = minilabInputWorkingFilename;
        var order = new HotFolderSizeOrder();
        // The order number is the last segment of the folder path.
        order.OrderNumber = Path.GetFileName(minilabInputWorkingFilename);
        
        var files = Directory.EnumerateFiles(folder, "*.jpg");
        foreach (var jpgFile in files) 
        {
            System.Windows.Size? size;
            int qty = 1;
            var details = FileDetails.GetSize(jpgFile);
            // An unreadable image is logged and left out, so the order can end up with fewer
            // prints than there are files, or with none.
            if (details.Item1 == null)
            {
                _messageLog.Error("Image error {jpgFile}", jpgFile);
                continue;
            }

            size = details.Item1;
            qty = details.Item2;
            order.Prints.Add(new HotFolderSizePrint
                { WidthIn = size.Value.Width, LengthIn = size.Value.Height, WorkingFileName = jpgFile, Quantity = qty, CreationTime = details.Item3});
        }
        
        order.Prints = SortPrints(order.Prints, _hotfolderSort);
        return order;
    }

    /// <summary>
    /// Date mode orders by creation time, and any other mode orders by FileName. The order is
    /// ascending unless Descending is set, and a new list is returned in place of the old one.
    /// </summary>
    private static List<HotFolderSizePrint> SortPrints(IList<HotFolderSizePrint> print, HotfolderSort hotfolderSort)
    {
        IOrderedEnumerable<HotFolderSizePrint> orderedEnumerable;
        if (hotfolderSort.SortMode == HotfolderSortMode.Date)
        {
            if (hotfolderSort.SortOrder == HotfolderSortOrder.Descending)
                orderedEnumerable = print.OrderByDescending(p => p.CreationTime);
            else
                orderedEnumerable = print.OrderBy(p => p.CreationTime);
        }
        else
        {
            if (hotfolderSort.SortOrder == HotfolderSortOrder.Descending)
                orderedEnumerable = print.OrderByDescending(p => p.FileName);
            else
                orderedEnumerable = print.OrderBy(p => p.FileName);
        }

        return orderedEnumerable.Select(p => p).ToList();//make a copy
    }

}

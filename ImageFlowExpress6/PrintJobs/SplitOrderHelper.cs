/*
 * Splits one print order into several orders according to the output's minilab type. From the
 * public entry point, types "7" and "8" get the order back unchanged. Type "S" loads order
 * controller settings, sets each job's Group and DestFilename through SurelabHelper, and then
 * splits by channel and group. Other types split by runs of equal channel. Each new order copies
 * the source with new PrintOrder(order, false) and then receives its jobs. The "S" path can
 * reorder the source order's own job list.
 */
using System.Windows;
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using ImageInterfaces;

namespace ImageFlowExpress6.PrintJobs;

/// <summary>
/// Helper class to split the print orders list into groups of print jobs based on some criteria.
/// </summary>
internal static class SplitOrderHelper
{
    public static async Task<List<PrintOrder>> GetSplitOrderList(MinilabOutput minilabOutput, PrintOrder jobPrintOrder)
    {
        // Returns a one-element list holding the same order object, not a copy.
        if (minilabOutput.MinilabType == "7" || minilabOutput.MinilabType == "8")
        {
            return new List<PrintOrder> { jobPrintOrder };
        }

        // Type "S" uses the stored settings for the minilab, which may be null. Any other type
        // gets defaults that keep the order number and filename from the XML, with no grouping or
        // reversal.
        var surelabSettings = minilabOutput.MinilabType == "S"
            ? await SurelabHelper.GetSurelabSettingsAsync(minilabOutput.MinilabId)
            : new(){FilenameMode = FilenameMode.FromXml, OrderIdMode = OrderMode.FromXml, Group = false, Reverse = false};

        return GetSplitOrders(minilabOutput, jobPrintOrder, surelabSettings);
    }

    private static List<PrintOrder> GetSplitOrders(MinilabOutput minilabOutput, PrintOrder order, OrderControllerSettings surelabSettings)
    {
        List<PrintOrder> orders;
        if (minilabOutput.MinilabType == "S")
        {
            if (surelabSettings.Reverse)
            {
                // Sorts the job list in place into descending order by the job's own CompareTo.
                // Because this happens before names are set and before splitting, every later step
                // walks the jobs in reversed order.
                order.PrintJobs.Sort((a, b) => b.CompareTo(a));
            }

            // Group and DestFilename must be filled before the split, because
            // SplitOrderByChannelComment opens a new order whenever Group changes.
            SurelabHelper.SetCommentAndFilename(order, surelabSettings.OrderIdMode, surelabSettings.FilenameMode);
            orders = SplitOrderByChannelComment(order, (OrderMode)surelabSettings.OrderIdMode, (bool)surelabSettings.Group);
        }
        else if (minilabOutput.MinilabType == "7")
        {
            orders = SplitOrderByWidth(order);
        }
        else
        {
            orders = SplitOrderByChannel(order);
        }

        return orders;
    }

    /// <summary>
    /// Walks the jobs in their current order and opens a new order whenever the channel differs
    /// from the previous job's. Non-adjacent jobs of the same channel therefore land in separate
    /// orders: channels A, A, B, A give three orders, [A, A], [B] and [A]. An empty job list gives
    /// an empty result.
    /// </summary>
    private static List<PrintOrder> SplitOrderByChannel(PrintOrder order)
    {
        List<PrintOrder> orders = new();
        var currentChannel = "";
        PrintOrder currentOrder = new PrintOrder(order, false);

        foreach (var printJob in order.PrintJobs)
        {
            if (printJob.Channel != currentChannel)
            {
                PrintOrder newOrder = new PrintOrder(order, false) { Channel = printJob.Channel };
                newOrder.PrintJobs.Add(printJob);
                orders.Add(newOrder);
                currentOrder = newOrder;
                currentChannel = printJob.Channel;
            }
            else
            {
                currentOrder.PrintJobs.Add(printJob);
            }
        }

        return orders;
    }

    /// <summary>
    /// Groups jobs by WidthMm regardless of adjacency. GroupBy keeps keys in order of first
    /// appearance and jobs in their original order within each key. For example, widths 152, 102,
    /// 152 give [152, 152] and [102]. A single width returns the original order object itself, and
    /// an empty job list returns an empty list.
    /// </summary>
    private static List<PrintOrder> SplitOrderByWidth(PrintOrder order)
    {
        List<PrintOrder> printOrders = new();

        var printJobsByWidth = order.PrintJobs.GroupBy(p => p.WidthMm).ToList();
        if (printJobsByWidth.Count() == 1)
        {
            return new List<PrintOrder> { order };
        }

        foreach (var printJobwidthGroup in printJobsByWidth)
        {
            PrintOrder newOrder = new PrintOrder(order, false);
            newOrder.PrintJobs.AddRange(printJobwidthGroup);
            printOrders.Add(newOrder);
        }

        return printOrders;
    }

    /// <summary>
    /// Like SplitOrderByChannel, but a change of Group also starts a new order, and the order
    /// number is taken from the job that opens it.
    /// </summary>
    private static List<PrintOrder> SplitOrderByChannelComment(PrintOrder order, OrderMode orderMode,
        bool groupChannels)
    {
        List<PrintOrder> orders = new();

        var currentChannel = "";
        var currentGroup = "";
        if (groupChannels)
        {
            // Sorts descending by channel, ignoring case, then by group, so the jobs of each channel
            // and group become adjacent. The sort is stable, so job order within a group is kept.
            order.PrintJobs = order.PrintJobs.OrderByDescending(p => p.Channel, StringComparer.InvariantCultureIgnoreCase)
                .ThenBy(p => p.Group, StringComparer.Ordinal).ToList();
        }

        PrintOrder currentOrder = new PrintOrder(order, false);

        foreach (var printJob in order.PrintJobs)
        {
            // A change in either channel or group opens a new order. For example, (A, g1), (A,
            // g1), (A, g2) give two orders, because only the third job differs.
            if (printJob.Channel != currentChannel || printJob.Group != currentGroup)
            {
                PrintOrder newOrder = new PrintOrder(order, false) { Channel = printJob.Channel };
                // CodeBackprint joins the source order number and the job's original filename, for
                // example "1234: img.jpg", passed through Truncate(100). IfNextBackprint uses the
                // filename alone. Backprint1 and Backprint2 use the matching backprint line, or
                // the source number when that line is blank. Every other mode keeps the source
                // number.
                switch (orderMode)
                {
                    case OrderMode.CodeBackprint:
                        newOrder.OrderNumber = order.OrderNumber + ": " + printJob.OriginalImageFilename;
                        newOrder.OrderNumber = newOrder.OrderNumber.Truncate(100);
                        break;
                    case OrderMode.FromXml:
                        newOrder.OrderNumber = order.OrderNumber;
                        break;
                    case OrderMode.IfNextBackprint:
                        newOrder.OrderNumber = printJob.OriginalImageFilename;
                        break;
                    case OrderMode.Backprint1:
                        if (string.IsNullOrWhiteSpace(printJob.BackprintLine1))
                        {
                            newOrder.OrderNumber = order.OrderNumber;
                        }
                        else
                        {
                            newOrder.OrderNumber = printJob.BackprintLine1;
                        }
                        break;
                    case OrderMode.Backprint2:
                        if (string.IsNullOrWhiteSpace(printJob.BackprintLine2))
                        {
                            newOrder.OrderNumber = order.OrderNumber;
                        }
                        else
                        {
                            newOrder.OrderNumber = printJob.BackprintLine2;
                        }
                        break;
                    default:
                        newOrder.OrderNumber = order.OrderNumber;
                        break;
                }

                newOrder.PrintJobs.Add(printJob);
                orders.Add(newOrder);
                currentOrder = newOrder;
                currentChannel = printJob.Channel;
                currentGroup = printJob.Group;
            }
            else
            {
                currentOrder.PrintJobs.Add(printJob);
            }

        }

        return orders;
    }
}

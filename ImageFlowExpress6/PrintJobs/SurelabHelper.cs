/*
 * Prepares print jobs for Surelab output. It loads the order controller settings stored for a
 * minilab and, for every job in an order, fills DestFilename and Group according to an order mode
 * and a filename mode. Group comes from a backprint line, the destination filename or the order
 * number. DestFilename can be replaced by a backprint line. Backprint text is first cleaned and
 * shortened by ParseShortenFilename.
 */
using System.Text.RegularExpressions;
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.PrintOrders;
using ImageFlowData66.Data;
using ImageInterfaces;

namespace ImageFlowExpress6.PrintJobs;

public static class SurelabHelper
{
    public static async Task<OrderControllerSettings?> GetSurelabSettingsAsync(Guid id)
    {
        // A new DataV66 is created for each call, and the result is null when no settings are
        // found.
        IImageflowData data = new DataV66();
        return await data.GetOrderControllerPrintAsync(id);
    }

    internal static void SetCommentAndFilename(PrintOrder printOrder, OrderMode? orderMode, FilenameMode? filenameMode)
    {
        // Null modes fall back to FromXml. The public overload below instead maps a null order
        // number to "".
        orderMode ??= OrderMode.FromXml;
        filenameMode ??= FilenameMode.FromXml;
        foreach (var printJob in printOrder.PrintJobs)
        {
            SetCommentAndFilename(printOrder.OrderNumber, printJob, (OrderMode)orderMode, (FilenameMode)filenameMode);
        }
    }

    public static void SetCommentAndFilename(PrintOrder printOrder, OrderMode orderMode, FilenameMode filenameMode)
    {
        foreach (var printJob in printOrder.PrintJobs)
        {
            SetCommentAndFilename(printOrder.OrderNumber ?? "", printJob, orderMode, filenameMode);
        }
    }

    private static void SetCommentAndFilename(string orderNumber, PrintJob printJob, OrderMode orderMode, FilenameMode filenameMode)
    {
        if (string.IsNullOrWhiteSpace(printJob.DestFilename))
        {
            // A blank DestFilename takes the name part of ImageFilename, which IfNextBackprint
            // grouping below then reads.
            printJob.DestFilename = Path.GetFileName(printJob.ImageFilename);
        }
        switch (orderMode)
        {
            case OrderMode.Backprint1:
                // For example, BackprintLine1 "Smith prints" gives Group "Smith prints", cut to 40
                // characters. A blank line gives the order number instead.
                printJob.Group = !string.IsNullOrWhiteSpace(printJob.BackprintLine1) ? ParseShortenFilename(printJob.BackprintLine1,40) : orderNumber;
                break;
            case OrderMode.Backprint2:
                printJob.Group = !string.IsNullOrWhiteSpace(printJob.BackprintLine2) ? ParseShortenFilename(printJob.BackprintLine2, 40) : orderNumber;
                break;
            case OrderMode.IfNextBackprint:
                printJob.Group = ParseShortenFilename(printJob.DestFilename, 40);
                break;
            default:
                printJob.Group = orderNumber;
                break;
        }
        // Filename modes other than Backprint1 and Backprint2, or a blank backprint line, leave
        // DestFilename unchanged. Backprint names are cut to 35 characters.
        switch (filenameMode)
        {
            case FilenameMode.Backprint1:
                if (!string.IsNullOrWhiteSpace(printJob.BackprintLine1))
                {
                    printJob.DestFilename = ParseShortenFilename(printJob.BackprintLine1,35);
                }
                break;
            case FilenameMode.Backprint2:
                if (!string.IsNullOrWhiteSpace(printJob.BackprintLine2))
                {
                    printJob.DestFilename = ParseShortenFilename(printJob.BackprintLine2, 35);
                }
                break;
        }
    }
    /// <summary>
    /// Cleanup runs in a fixed order: non-ASCII removal, placeholder replacement, invalid-character
    /// removal, then truncation, so the length limit counts the final text. For example, "Ä[C] a/b"
    /// becomes "(c) ab".
    /// </summary>
    private static string ParseShortenFilename(string backprint, int length = 35)
    {
        if (string.IsNullOrWhiteSpace(backprint))
        {
            return string.Empty;
        }
        // Remove non ascii characters
        backprint = Regex.Replace(backprint, @"[^\u0000-\u007F]", string.Empty);

        // replace year and copyright placeholders
        backprint = backprint.Replace("[YYYY]", $"{DateTime.Now.Year}");
        backprint = backprint.Replace("[C]", "(c)");
        backprint = backprint.Replace("[R]", "(r)");

        // remove Invalid characters
        var invalidChars = new string(System.IO.Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        // Characters are removed one at a time, so a character listed in both arrays is simply
        // stripped twice.
        foreach (var invalidChar in invalidChars)
        {
           backprint = backprint.Replace(invalidChar.ToString(), "");
        }

        //Shorten to the given length for surelab filename
        if (backprint.Length > length)
        {
            backprint = backprint.Substring(0, length);
        }
        return backprint;
    }
}

/*
 * Prints a list of image jobs to a named Windows printer. Print resolves the queue and a print
 * ticket from the devModeItem bytes and reads the imageable area. It asks the user to confirm when
 * the template exceeds the page, then expands the jobs into one entry per printed page and hands
 * them to an ImagePaginator through a PrintDialog. Paginator progress is forwarded with a page
 * count appended, and the outcome is both raised through Progress and returned.
 */
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using OMPrintInterfaces.Order;
using ImageInterfaces.ColorConvert;
using ImageInterfaces;

namespace WinPrinterOutput;

public sealed class WinPrint
{
    private int _totalPages;
    private readonly IWinPrintImageProcess _imageProcessor;
    private Guid _orderId;
    /// <summary>
    /// Set only by ReportError and never cleared, so it keeps its value across Print calls on the
    /// same instance.
    /// </summary>
    private bool isError = false;
    public event EventHandler<PrintingEventArgs>? Progress;

    public WinPrint(Guid orderId, IWinPrintImageProcess imageProcessor)
    {
        _orderId = orderId;
        _imageProcessor = imageProcessor;
    }

    public static bool PrinterExists(string name)
    {
        try
        {
            // Any failure while listing printers counts as the printer not existing.
            if (WinPrinter.DevModeSetup.GetPrinterNames().Contains(name))
                return true;
        }
        catch (Exception ex)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Prints to selected windows printer
    /// </summary>
    public PrintingEventArgs Print(string pageName, string selectedPrinter, byte[] devModeItem, int schema, double widthIn, double heightIn,
        IList<WinPrintJob> printJobs, bool collate, bool invert, bool debug)
    {
        if (!printJobs.Any())
            return new PrintingEventArgs(_orderId, true, false, "Nothing to print");

        if (pageName.Length > 50)
            pageName = pageName.Substring(0, 50);

        PrintQueue printQueue = WinPrinter.DevModeSetup.GetPrintQueue(selectedPrinter);
        if (printQueue == null)
            throw new WinPrintException("Printer not found");

        printQueue.Refresh();

        PrintTicket printTicket = WinPrinter.DevModeSetup.GetPrintTicket(devModeItem, selectedPrinter, schema);

        if (printTicket.PageMediaSize.Height == null || printTicket.PageMediaSize.Width == null)
            return new PrintingEventArgs(_orderId, true, false, "Invalid page size");

        PrintCapabilities printCap = printQueue.GetPrintCapabilities(printTicket);
        if (printCap.PageImageableArea == null)
            throw new WinPrintException("Invalid page setup");

        // PrintCapabilities reports the imageable area in 1/96-inch units, the units the paginator
        // draws in.
        Rect pageSizeImageable = new Rect(printCap.PageImageableArea.OriginWidth, printCap.PageImageableArea.OriginHeight,
            printCap.PageImageableArea.ExtentWidth, printCap.PageImageableArea.ExtentHeight);

        // Passing collate forces collated output; otherwise the ticket's own collation setting
        // decides.
        var ticketCollate = collate ? Collation.Collated : printTicket.Collation;

        if (!CompareSizes(printTicket, widthIn, heightIn))
        {
            return new PrintingEventArgs(_orderId, true, false, "Printing cancelled");
        }

        var po = printTicket.PageOrder;

        try
        {
            printJobs = CollatePrintJobList(printJobs, ticketCollate == Collation.Collated, invert,
                po == PageOrder.Reverse);
        }
        catch (Exception ex)
        {
        }

        if (printJobs.Count == 0)
            throw new WinPrintException("Nothing to print");

        _totalPages = printJobs.Count;

        PrintDialog printDialog = new ();

        printDialog.PrintTicket = printTicket;

        printDialog.PrintQueue = printQueue;

        // if product size 0 then we use page size
        Size productSize96;
        // Product size is given in inches and converted to 1/96-inch units, so 4 x 6 inches gives
        // 384 x 576. A zero on either side falls back to the whole imageable area.
        if (widthIn == 0 || heightIn == 0)
        {
            productSize96 = new Size(pageSizeImageable.Width, pageSizeImageable.Height);
        }
        else
        {
            productSize96 = new Size(widthIn * 96, heightIn * 96);
        }

        ImagePaginator? imagePaginator = null;
        try
        {
            imagePaginator = new ImagePaginator(_orderId, _imageProcessor, printJobs, productSize96, pageSizeImageable, debug);

            imagePaginator.PrintProgress += dp_printProgress;

            imagePaginator.GetPageCompleted += ImagePaginator_GetPageCompleted1;

            printDialog.PrintDocument(imagePaginator, pageName);

            imagePaginator.PrintProgress -= dp_printProgress;
        }
        catch (Exception ex)
        {
            // Paginator failures arrive already wrapped with the page number, so InnerException is
            // the original cause. The error is reported through Progress before being rethrown.
            ReportError(ex.Message, ex.InnerException);
            
            throw new WinPrintException("Error encountered while printing", ex);
        }
        finally
        {
            printDialog.PrintQueue.Dispose();
            
            imagePaginator?.Dispose();
        }

        if (!isError)
        {
            var e = new PrintingEventArgs(_orderId, false, true, $"Printed {_totalPages} pages");

            OnProgress(e);
            return e;
        }

        var a = new PrintingEventArgs(_orderId, true, false,
            $"Error on {selectedPrinter}");
        OnProgress(a);
        return a;
    }

    private void ImagePaginator_GetPageCompleted1(object? sender, GetPageCompletedEventArgs e)
    {

    }

    /// <summary>
    /// Expands each job into one copy per unit of Quantity. Collated order deals one of each job
    /// per round until quantities run out: A x2 and B x3 give A, B, A, B, B, while uncollated gives
    /// A, A, B, B, B. Copies are new objects so Invert can differ per page. When no quantity
    /// exceeds 1, the caller's list is returned as is, so inversion changes the caller's own jobs.
    /// Print checks for an empty list first, because Max throws on one.
    /// </summary>
    private static IList<WinPrintJob> CollatePrintJobList(IList<WinPrintJob> winPrintJobList, bool collate, bool invert,
        bool reversePageOrder = false)
    {
        IList<WinPrintJob> printList = new List<WinPrintJob>();

        int maxQuantity = winPrintJobList.Select(p => p.Quantity).Max();

        if (maxQuantity > 1 & collate)
        {
            // Reference equality keeps apart jobs that the record would treat as equal by value;
            // otherwise two identical jobs would collide and Add would throw.
            Dictionary<WinPrintJob, int> jobTally = new Dictionary<WinPrintJob, int>(ReferenceEqualityComparer.Instance);

            foreach (var job in winPrintJobList)
                jobTally.Add(job, 0);

            for (int i = 0; i < maxQuantity; i++)
            {
                foreach (var job in winPrintJobList)
                {
                    if (jobTally[job] < job.Quantity)
                    {
                        printList.Add(new WinPrintJob(job));
                        jobTally[job]++;
                    }
                }
            }
        }
        else
        {
            if (maxQuantity > 1)
            {
                foreach (var job in winPrintJobList)
                {
                    for (int i = 0; i < job.Quantity; i++)
                        printList.Add(new WinPrintJob(job));
                }
            }
            else
            {
                printList = winPrintJobList;
            }
        }

        // Reversing runs before inversion, so odd and even pages count from the first page sent.
        if (reversePageOrder)
            printList = printList.Reverse().ToList();

        // Pages count from 1, so pages 2, 4, 6 and so on get Invert true and the rest false,
        // overwriting each job's own value.
        if (invert)
        {
            int page = 0;
            foreach (var printJob in printList)
            {
                page++;
                if (page % 2 == 0)
                    printJob.Invert = true;
                else
                    printJob.Invert = false;
            }
        }

        return printList;
    }

    private void ImagePaginator_GetPageCompleted(object? sender, GetPageCompletedEventArgs e)
    {
        var page = e.DocumentPage;

        var pageNumber = e.PageNumber;
    }

    private static bool CompareSizes(PrintTicket printTicket, double widthIn, double heightIn)
    {
        if (printTicket.PageMediaSize.Height == null)
            return true;
        if (printTicket.PageMediaSize.Width == null)
            return true;

        var hdevice = printTicket.PageMediaSize.Height.Value;
        var wdevice = printTicket.PageMediaSize.Width.Value;

        // PageMediaSize is in 1/96-inch units; dividing by 96 gives inches to match the template
        // size.
        var hdy = hdevice / 96;
        var wdx = wdevice / 96;

        return CompareSizes(new Size(wdx, hdy), new Size(widthIn, heightIn));
    }

    /// <summary>
    /// Compares the sorted sides, so orientation does not matter, with a 0.1 inch tolerance on
    /// each. An 8.5 x 11 page with an 8.7 x 11 template exceeds it by 0.2 and asks the user. The
    /// dialog defaults to Cancel, and any answer but OK returns false.
    /// </summary>
    private static bool CompareSizes(Size pageSize, Size dakisSize)
    {
        var maxPageSide = Math.Max(pageSize.Width, pageSize.Height);
        var maxDakiSide = Math.Max(dakisSize.Width, dakisSize.Height);

        var minPageSide = Math.Min(pageSize.Width, pageSize.Height);
        var minDakiSide = Math.Min(dakisSize.Width, dakisSize.Height);

        if (maxDakiSide - maxPageSide > 0.1 || minDakiSide - minPageSide > 0.1)
        {
            if (System.Windows.MessageBox.Show($"Template size {minDakiSide} x {maxDakiSide} " +
                                               $"exceeds printer page size {minPageSide:F2} x {maxPageSide:F2}. " +
                                               $"{Environment.NewLine} Continue?", "Page size mismatch", MessageBoxButton.OKCancel, MessageBoxImage.Question,
                                               MessageBoxResult.Cancel)
                != MessageBoxResult.OK)
            {
                return false;
            }
        }

        return true;
    }

    private void dp_printProgress(object? sender, PrintingEventArgs printEventArgs)
    {
        OnProgress(printEventArgs, _totalPages);
    }

    /// <summary>
    /// Marks the run as failed and raises Progress with page and total zeroed and the inner
    /// exception attached.
    /// </summary>
    private void ReportError(string? message, Exception? ex)
    {
        isError = true;
        OnProgress(new PrintingEventArgs(_orderId, true, false, message) { ExceptionError = ex, Page = 0, TotalPages = 0});
    }

    /// <summary>
    /// Appends the page and the total, so "Printing page " on page 3 of 10 becomes "Printing page
    /// 3/10".
    /// </summary>
    private void OnProgress(PrintingEventArgs printEventArgs, int totalPages)
    {
        printEventArgs.Message = $"{printEventArgs.Message} {printEventArgs.Page}/{totalPages}";
        Progress?.Invoke(this, printEventArgs);
    }

    private void OnProgress(PrintingEventArgs winPrintEventArgs)
    {
        Progress?.Invoke(this, winPrintEventArgs);
    }
}

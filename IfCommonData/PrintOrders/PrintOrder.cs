using System.IO;
using IfCommonData.XML;

namespace IfCommonData.PrintOrders;

/// <summary>
/// An order read from an input, with its print jobs. Each order has its own Id, also a copy made
/// to split an order.
/// </summary>
public class PrintOrder
{
    private readonly CancellationTokenSource _tokenSource = new();

    public PrintOrder()
    {
    }

    public PrintOrder(string orderNumber)
    {
        OrderNumber = orderNumber;
    }

    /// <summary>
    /// Copies the order's header (number, channel, customer, printer, its queued job) under a new
    /// Id; the print jobs are copied only when copyPrintJobs is set.
    /// </summary>
    public PrintOrder(PrintOrder order, bool copyPrintJobs)
    {
        OrderNumber = order.OrderNumber;
        Channel = order.Channel;
        Surface = order.Surface;
        PrinterName = order.PrinterName;
        WidthIn = order.WidthIn;
        MinilabName = order.MinilabName;
        CustomerName = order.CustomerName;
        Printsize = order.Printsize;
        BackprintLine1 = order.BackprintLine1;
        BackprintLine2 = order.BackprintLine2;
        CmsFlag = order.CmsFlag;
        PaperFittingFlag = order.PaperFittingFlag;
        printingJob = order.printingJob;
        if (copyPrintJobs)
        {
            PrintJobs.AddRange(order.PrintJobs);
        }
    }

    /// <summary>
    /// An order read from an ImageFlow XML file; the jobs are numbered in file order.
    /// </summary>
    public PrintOrder(XmlOrder xmlOrder)
    {
        OrderNumber = xmlOrder.OrderNumber;
        CustomerName = xmlOrder.CustomerName;
        var line = 0;
        foreach (var print in xmlOrder.Prints)
        {
            var printJob = new PrintJob(++line, print.ImageFilename, print.Quantity, print.WidthIn, print.LengthIn)
            {
                WidthMm = print.WidthhMm,
                LengthMm = print.LengthMm,
                SurfaceIn = print.Surface,
                BackprintLine1 = print.BackprintLine1,
                BackprintLine2 = print.BackprintLine2,
                DestFilename = Path.GetFileName(print.ImageFilename)
            };
            if (!string.IsNullOrWhiteSpace(print.Channel))
            {
                printJob.Channels.Add(print.Channel);
            }
            printJob.Channels.AddRange(print.Channels);
            PrintJobs.Add(printJob);
        }
    }

    public Guid Id { get; } = Guid.NewGuid();
    public string OrderNumber { get; set; } = string.Empty;
    public List<PrintJob> PrintJobs { get; set; } = new();
    public string? Channel { get; set; }
    public string? Surface { get; set; }
    public string PrinterName { get; set; } = string.Empty;
    public double? WidthIn { get; set; }
    public string? MinilabName { get; set; }
    public string? CustomerName { get; set; }
    public string? Printsize { get; set; }
    public string? BackprintLine1 { get; set; }
    public string? BackprintLine2 { get; set; }
    public bool CmsFlag { get; set; }
    public string? PaperFittingFlag { get; set; }

    /// <summary>
    /// Ids of the orders sent to remote controllers for this order.
    /// </summary>
    public List<Guid> RemoteIds { get; } = new();

    /// <summary>
    /// The queued job that prints this order.
    /// </summary>
    public PrintingJob? printingJob { get; set; }

    /// <summary>
    /// Cancelled together with the queued job, when the order has one.
    /// </summary>
    public CancellationTokenSource TokenSource => printingJob?.TokenSource ?? _tokenSource;
}

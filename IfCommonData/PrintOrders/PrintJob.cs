using ImageInterfaces;

namespace IfCommonData.PrintOrders;

/// <summary>
/// How an image is placed on its page.
/// </summary>
public enum PageFill
{
    None,
    Fit,
    Fill
}

/// <summary>
/// One image of an order with its quantity. Jobs sort by their line number (the id the reader
/// gives them, e.g. the frame number of an NHF file).
/// </summary>
public class PrintJob : IComparable<PrintJob>, IComparable
{
    public PrintJob(int id, string imageFilename, int quantity)
    {
        Id = id;
        ImageFilename = imageFilename;
        Quantity = quantity;
    }

    public PrintJob(int id, string imageFilename, int quantity, double? widthIn, double? lengthIn)
        : this(id, imageFilename, quantity)
    {
        WidthIn = widthIn;
        LengthIn = lengthIn;
    }

    public int Id { get; }
    public string ImageFilename { get; set; }
    public int Quantity { get; set; }

    /// <summary>
    /// Source channels as read from the order (folder names, size names, ...).
    /// </summary>
    public List<string> Channels { get; } = new();

    /// <summary>
    /// Destination channel (page id) on the target minilab.
    /// </summary>
    public string? Channel { get; set; }

    public double? WidthIn { get; set; }
    public double? LengthIn { get; set; }
    public double? WidthMm { get; set; }
    public double? LengthMm { get; set; }
    public string? SurfaceIn { get; set; }
    public string? SurfaceOut { get; set; }
    public string? PrinterName { get; set; }
    public string? Group { get; set; }
    public string? OriginalImageFilename { get; set; }
    public string? DestFilename { get; set; }
    public string? BackprintLine1 { get; set; }
    public string? BackprintLine2 { get; set; }
    public PageFill FitFill { get; set; }
    public AdjustValuesEventArgs? AdjustValues { get; set; }
    public bool Invert { get; set; }
    public bool? Skip { get; set; }

    public int CompareTo(PrintJob? other)
    {
        return other == null ? 1 : Id.CompareTo(other.Id);
    }

    public int CompareTo(object? obj)
    {
        return CompareTo(obj as PrintJob);
    }
}

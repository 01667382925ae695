namespace IfCommonData.XML;

/// <summary>
/// An ImageFlow XML order file, read with XmlSerializer.
/// </summary>
public class XmlOrder
{
    public string OrderNumber { get; set; } = string.Empty;
    public string? CustomerName { get; set; }
    public List<XmlPrint> Prints { get; set; } = new();
}

/// <summary>
/// A print of an XML order: its image (relative to the order folder in the file) and either a
/// channel or a size.
/// </summary>
public class XmlPrint
{
    public string ImageFilename { get; set; } = string.Empty;
    public int Quantity { get; set; } = 1;
    public string? Channel { get; set; }
    public List<string> Channels { get; set; } = new();
    public double? WidthIn { get; set; }
    public double? LengthIn { get; set; }
    public double WidthhMm { get; set; }
    public double LengthMm { get; set; }
    public string? Surface { get; set; }
    public string? BackprintLine1 { get; set; }
    public string? BackprintLine2 { get; set; }
}

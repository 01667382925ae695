using System.Printing;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IfCommonData.WinPrinter;

/// <summary>
/// A Windows printer output and its pages.
/// </summary>
public class WinPrinterSetting
{
    public Guid OutputId { get; set; }
    public string MinilabName { get; set; } = string.Empty;
    public bool IsEnabled { get; set; }
    public byte? OrderPrintType { get; set; }
    public int? PrintMode { get; set; }
    public string? PrinterName { get; set; }
    public IList<WinPrinterPageViewData> Pages { get; set; } = new List<WinPrinterPageViewData>();
}

/// <summary>
/// A page (channel) of a Windows printer: the driver settings (DEVMODE) captured for it, its page
/// size in 1/96 inch and the image size printed on it.
/// </summary>
public partial class WinPrinterPageViewData : ObservableObject
{
    [ObservableProperty]
    private Guid _id;
    [ObservableProperty]
    private Guid _winPrinterId;
    [ObservableProperty]
    private string _name = string.Empty;
    [ObservableProperty]
    private int _pageNumber;
    [ObservableProperty]
    private byte[]? _devModeBytes;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WidthIn))]
    private double _width96;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HeightIn))]
    private double _height96;
    [ObservableProperty]
    private double _realWidth96;
    [ObservableProperty]
    private double _realHeight96;
    [ObservableProperty]
    private Duplexing? _duplex;
    [ObservableProperty]
    private PageBorderless? _borderless;
    [ObservableProperty]
    private double _dpi;
    [ObservableProperty]
    private int _schema;
    [ObservableProperty]
    private double? _imageWidthIn;
    [ObservableProperty]
    private double? _imageHeightIn;

    /// <summary>
    /// Page width in inches (Width96 / 96).
    /// </summary>
    public double WidthIn => Width96 / 96;

    /// <summary>
    /// Page height in inches (Height96 / 96).
    /// </summary>
    public double HeightIn => Height96 / 96;

    /// <summary>
    /// Copies every value of source into this page.
    /// </summary>
    public void Copy(WinPrinterPageViewData source)
    {
        Id = source.Id;
        WinPrinterId = source.WinPrinterId;
        Name = source.Name;
        PageNumber = source.PageNumber;
        DevModeBytes = source.DevModeBytes;
        Width96 = source.Width96;
        Height96 = source.Height96;
        RealWidth96 = source.RealWidth96;
        RealHeight96 = source.RealHeight96;
        Duplex = source.Duplex;
        Borderless = source.Borderless;
        Dpi = source.Dpi;
        Schema = source.Schema;
        ImageWidthIn = source.ImageWidthIn;
        ImageHeightIn = source.ImageHeightIn;
    }

    /// <summary>
    /// Equal when every value is equal, so a page can be compared with its saved copy.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is WinPrinterPageViewData other
               && Id == other.Id
               && WinPrinterId == other.WinPrinterId
               && Name == other.Name
               && PageNumber == other.PageNumber
               && (DevModeBytes ?? []).SequenceEqual(other.DevModeBytes ?? [])
               && Width96.Equals(other.Width96)
               && Height96.Equals(other.Height96)
               && RealWidth96.Equals(other.RealWidth96)
               && RealHeight96.Equals(other.RealHeight96)
               && Duplex == other.Duplex
               && Borderless == other.Borderless
               && Dpi.Equals(other.Dpi)
               && Schema == other.Schema
               && ImageWidthIn.Equals(other.ImageWidthIn)
               && ImageHeightIn.Equals(other.ImageHeightIn);
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}

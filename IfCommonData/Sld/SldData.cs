using CommunityToolkit.Mvvm.ComponentModel;

namespace IfCommonData.Sld;

/// <summary>
/// An SLD controller output and the printers it drives.
/// </summary>
public class SldData
{
    public Guid Id { get; set; }
    public Guid OutputId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string IpAddress { get; set; } = string.Empty;
    public IList<SldPrinterSetting> SldPrinterSettings { get; set; } = new SldPrinterSettingsList();
}

/// <summary>
/// A printer reported by an SLD controller.
/// </summary>
public partial class SldPrinterSetting : ObservableObject
{
    [ObservableProperty]
    private string? _pcName;
    [ObservableProperty]
    private string? _printerName;

    public Guid Id { get; set; }
    public string? PrinterModel { get; set; }
    public int PaperSources { get; set; }
}

public class SldPrinterSettingsList : List<SldPrinterSetting>
{
}

/// <summary>
/// A page (channel) that an SLD controller printer offers.
/// </summary>
public class SldPrinterChannel
{
    public string Id { get; set; } = string.Empty;
    public string? PrinterName { get; set; }
    public string? Description { get; set; }
    public string? PageName { get; set; }
    public double WidthIn { get; set; }
    public double HeightIn { get; set; }
    public bool HasBorder { get; set; }
    public int PageNumber { get; set; }
}

public class SldPrinterChannelList : List<SldPrinterChannel>
{
}

/// <summary>
/// An SLD3000 controller output, its printer and the pages it offers.
/// </summary>
public class Sld3000Data
{
    public Guid Id { get; set; }
    public Guid OutputId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string IpAddress { get; set; } = string.Empty;
    public Guid PrinterId { get; set; }
    public string? PrinterName { get; set; }
    public IList<Sld3000Page> Sld3000PageList { get; set; } = new List<Sld3000Page>();
}

/// <summary>
/// A page of an SLD3000 printer: its id (sent as the page id of a print) and size in inches.
/// </summary>
public class Sld3000Page
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public double WidthIn { get; set; }
    public double HeightIn { get; set; }
    public int PageNumber { get; set; }
}

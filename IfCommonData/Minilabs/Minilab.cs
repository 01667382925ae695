using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.Enums;
using IfCommonData.Matching;
using OMInterfaces.Interfaces;
using ServiceReferences;

namespace IfCommonData.Minilabs;

/// <summary>
/// What inputs and outputs have in common: id, name, model type code and folder.
/// </summary>
public partial class Minilab : ObservableObject
{
    public Guid MinilabId { get; set; }
    public string MinilabName { get; set; } = string.Empty;

    /// <summary>
    /// The one-character type code of the minilab model ("S", "7", "W", "Z", ...).
    /// </summary>
    public string MinilabType { get; set; } = string.Empty;

    public string? Folder { get; set; }
    public DeleteMode FileDeleteMode { get; set; }

    /// <summary>
    /// How this minilab's channels are matched, from its type code.
    /// </summary>
    public ChannelSetting ChannelMode => ChannelSetting.FromMinilabType(MinilabType);

    public int? TotalPrints { get; set; }
}

/// <summary>
/// A source of orders (hot folder, XML, PDF, ...). Filename is the order file or folder found in
/// the input folder; WorkingFilename is its name while it is processed.
/// </summary>
public class MinilabInput : Minilab
{
    public MinilabInput()
    {
    }

    public MinilabInput(string folder, Guid id, string name, string type)
    {
        Folder = folder;
        MinilabId = id;
        MinilabName = name;
        MinilabType = type;
    }

    public string Filename { get; set; } = string.Empty;
    public string WorkingFilename { get; set; } = string.Empty;
}

/// <summary>
/// A target that prints orders (order controller, SLD, Windows printer, ...), with its printers
/// and the state its monitor reports.
/// </summary>
public partial class MinilabOutput : Minilab
{
    [ObservableProperty]
    private int? _prints;
    [ObservableProperty]
    private PrinterState? _printerStateStatus;
    [ObservableProperty]
    private long _controllerSize;
    [ObservableProperty]
    private bool _isEnabled;

    public Guid Id { get; set; }
    public Guid OutputId { get; set; }
    public Guid MinilabModelId { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsOutput { get; set; }
    public string? PcName { get; set; }
    public PcType PcType { get; set; }
    public List<MinilabPrinter> Printers { get; } = new();
    public bool Monitor { get; set; }
    public bool MonitorQueue { get; set; }
    public MonitorType MonitorType { get; set; }

    /// <summary>
    /// Seconds to wait after an order before the next one is sent.
    /// </summary>
    public int? OrderPause { get; set; }

    public string? IdPreset { get; set; }
    public OrderIndexEnum IdIndexEnum { get; set; }
}

/// <summary>
/// A printer of an output; MinilabOutput is the output it belongs to.
/// </summary>
public class MinilabPrinter : Minilab
{
    public MinilabPrinter(MinilabOutput minilabOutput)
    {
        MinilabOutput = minilabOutput;
    }

    public MinilabOutput MinilabOutput { get; }
    public string? Name { get; set; }
    public string? PrinterName { get; set; }
    public string? PcName { get; set; }
    public long MaxControllerSize { get; set; }
}

/// <summary>
/// A minilab model: its name and its type code.
/// </summary>
public class MinilabModel
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
}

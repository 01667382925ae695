using IfCommonData.Enums;

namespace IfCommonData.InputOutputSettings;

/// <summary>
/// What every input has: a name and the folder it watches.
/// </summary>
public class InputSettings
{
    public string Name { get; set; } = string.Empty;
    public string Folder { get; set; } = string.Empty;
}

/// <summary>
/// A plain ("Z") or size ("Y") hot folder input.
/// </summary>
public class HotFolderSettings : InputSettings
{
    public Guid InputId { get; set; }
    public HotfolderSortMode SortMode { get; set; }
    public HotfolderSortOrder SortOrder { get; set; }
    public DeleteMode ArchiveMode { get; set; }
    public string? ArchiveFolder { get; set; }

    /// <summary>
    /// Seconds a folder must stay unchanged before it is read.
    /// </summary>
    public int WaitTime { get; set; }

    public int? OPTIONS { get; set; }
    public byte? Mode { get; set; }
}

/// <summary>
/// A Noritsu hot folder (NHF) input.
/// </summary>
public class NoritsuHotFolderSettings : InputSettings
{
    public Guid Id { get; set; }
    public byte? BackprintMode { get; set; }
    public DeleteMode DeleteMode { get; set; }
    public DeleteMode ArchiveMode { get; set; }
    public string? ArchiveFolder { get; set; }
    public InputOption OPTIONS { get; set; }
    public OrderNameMode OrderNameMode { get; set; }
}

/// <summary>
/// A Fuji C8 input; OrderHeader is the first character of its order folders.
/// </summary>
public class FujiC8Settings : InputSettings
{
    public Guid Id { get; set; }
    public string? OrderHeader { get; set; }
    public DeleteMode Delete { get; set; }
    public int? OPTIONS { get; set; }
    public string? ArchiveFolder { get; set; }
}

/// <summary>
/// An ImageFlow XML input.
/// </summary>
public class XmlSettings
{
    public string XmlName { get; set; } = string.Empty;
    public string XmlFolder { get; set; } = string.Empty;
    public bool DeleteMode { get; set; }
}

/// <summary>
/// A Surelab order controller output.
/// </summary>
public class SurelabSettings
{
    public Guid OutputId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? PcName { get; set; }
    public string? Folder { get; set; }
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Seconds to pause after each order.
    /// </summary>
    public int Delay { get; set; }

    public string? IdPreset { get; set; }
    public bool HasUpper { get; set; }
    public bool Monitor { get; set; }
    public MonitorType MonitorType { get; set; }
    public string? PrinterName { get; set; }
    public OrderMode OrderIdMode { get; set; }
    public FilenameMode FilenameMode { get; set; }
    public bool Group { get; set; }
    public bool ReversePrint { get; set; }
    public long MaxControllerSize { get; set; }
}

/// <summary>
/// A DPOF output; DpofId tells the normal from the extended DPOF layout.
/// </summary>
public class DpofSettings
{
    public Guid OutputId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Folder { get; set; } = string.Empty;
    public DpofIdEnum DpofId { get; set; }
    public string? PrinterName { get; set; }
}

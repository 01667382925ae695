using System.IO;

namespace IfCommonData.TextClasses;

/// <summary>
/// The images of a size hot folder, each with its size in inches.
/// </summary>
public class HotFolderSizeOrder
{
    public string OrderNumber { get; set; } = string.Empty;
    public IList<HotFolderSizePrint> Prints { get; set; } = new List<HotFolderSizePrint>();
}

public class HotFolderSizePrint
{
    public string WorkingFileName { get; set; } = string.Empty;

    /// <summary>
    /// The file name of WorkingFileName, by which prints sort by name.
    /// </summary>
    public string FileName => Path.GetFileName(WorkingFileName);

    public int Quantity { get; set; }
    public double WidthIn { get; set; }
    public double LengthIn { get; set; }
    public DateTime CreationTime { get; set; }
}

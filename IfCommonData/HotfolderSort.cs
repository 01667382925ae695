using IfCommonData.Enums;

namespace IfCommonData;

/// <summary>
/// How the files of a hot folder are ordered: by date or by name, ascending or descending.
/// </summary>
public struct HotfolderSort
{
    public HotfolderSortMode SortMode { get; set; }
    public HotfolderSortOrder SortOrder { get; set; }
}

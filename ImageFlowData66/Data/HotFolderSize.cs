using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

/// <summary>
/// Same shape as HotFolder but kept in a separate table, so a row here does not affect HotFolder.
/// </summary>
public class HotFolderSize
{
	[Key]
	[Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid InputId { get; set; }

	public byte? SortMode { get; set; }

    public byte? SortOrder { get; set; }

    public int? WaitTime { get; set; }

    /// <summary>
    /// Only this folder kind stores a mode; SaveHotFolderSizeSettings writes it.
    /// </summary>
    public byte? Mode { get; set; }

    [ForeignKey("InputId")]
    public virtual Input? Input { get; set; }
}

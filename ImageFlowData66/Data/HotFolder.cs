/*
 * Per-input settings row: InputId is both key and foreign key, so an Input has at most one; unset
 * values stay null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

public class HotFolder
{
    [Key]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid InputId { get; set; }

    public byte? SortMode { get; set; }

    public byte? SortOrder { get; set; }

    public int? WaitTime { get; set; }

    [ForeignKey("InputId")]
    public virtual Input? Input { get; set; }
}

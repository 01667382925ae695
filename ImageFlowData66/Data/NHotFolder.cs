/*
 * Per-input row: InputId is key and foreign key to Input, so an Input has at most one;
 * BackprintMode may be null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

public class NHotFolder
{
    [Key]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid InputId { get; set; }

    public byte? BackprintMode { get; set; }

    [ForeignKey("InputId")]
    public virtual Input? Input { get; set; }
}

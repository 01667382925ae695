/*
 * Settings row for an Output: OutputId is both key and foreign key, so each Output has at most
 * one; nullable columns stay null until set, while Monitor is always stored.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

public class OrderController
{

    [Key]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid OutputId { get; set; }

    public string? IdPreset { get; set; }

    public bool Monitor { get; set; }

    public bool? HasUpper { get; set; }

    public int? Delay { get; set; }

    public byte? FilenameMode { get; set; }

    public byte? OrderIdMode { get; set; }

    [ForeignKey("OutputId")]
    public virtual Output? Output { get; set; }
}

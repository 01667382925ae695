/*
 * Per-input settings row: InputId is both key and foreign key to Input, so an Input has at most
 * one; every setting may be null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

public class Pdf
{
	[Key]
	[Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid InputId { get; set; }

    public int? Crop { get; set; }

    public int? Dpi { get; set; }

    public byte? Cm { get; set; }

    public string? Profile { get; set; }

    [ForeignKey("InputId")]
    public virtual Input? Input { get; set; }
}

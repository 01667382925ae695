/*
 * InputId is both key and foreign key to Input, so each Input has at most one such row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

public class FujiC8Input
{
   

    [Key]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid InputId { get; set; }

    public string? OrderHeader { get; set; }

    [ForeignKey("InputId")]
    public virtual Input? Input { get; set; }
}

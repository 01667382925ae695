/*
 * EF entity keyed by Id; Input.MinilabModelId points here, and both collections start as empty
 * sets, so a new model never holds a null collection.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

public class MinilabModel
{
    public MinilabModel()
    {
        Inputs = new HashSet<Input>();
        Outputs = new HashSet<Output>();
    }

    [Key]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public string? Type { get; set; }

    public string? FolderFilter { get; set; }

    public byte Mode { get; set; }

    public virtual ICollection<Input> Inputs { get; set; }

    public virtual ICollection<Output> Outputs { get; set; }
}

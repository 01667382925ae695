using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

/// <summary>
/// One page size of an SLD3000 printer. Id is the key by naming convention; PrinterId ties the page
/// to its Printer row.
/// </summary>
public class Sld3000Page
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid PrinterId { get; set; }

    [ForeignKey("PrinterId")]
    public virtual Printer? Printer { get; set; }

    public string? Name { get; set; }

    public double WidthIn { get; set; }

    public double LengthIn { get; set; }

    public int PageNumber { get; set; }
}

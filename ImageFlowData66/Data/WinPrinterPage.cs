using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data;
/// <summary>
/// Page numbers and page names must each be unique within one WinPrinter. A duplicate makes
/// SaveChanges fail.
/// </summary>
[Index(nameof(PageNumber), nameof(WinPrinterId), IsUnique = true)]
[Index(nameof(Name), nameof(WinPrinterId), IsUnique = true)]
public class WinPrinterPage
{



    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }
    public int PageNumber { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// The System.Printing Duplexing and PageBorderless values, kept as the integers EF writes for
    /// those enums, so the model loads where System.Printing is absent. Null means no value was
    /// recorded.
    /// </summary>
    public int? Duplex { get; set; }
    public int? Borderless { get; set; }
    /// <summary>
    /// Raw bytes stored as a blob and passed through unchanged.
    /// </summary>
    public Byte[]? DevModeBytes { get; set; }
    public double Width96 { get; set; }
    public double RealHeight96 { get; set; }
    public double RealWidth96 { get; set; }
    public double Height96 { get; set; }
    public double? ImageWidthIn { get; set; }
    public double? ImageHeightIn { get; set; }
    public double Dpi { get; set; }
    public int Schema { get; set; }

    /// <summary>
    /// Foreign key found by convention through WinPrinter. WinPrinter's key is OutputId, so this
    /// holds the owning Output's Id.
    /// </summary>
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid WinPrinterId { get; set; }


    public WinPrinter? WinPrinter { get; set; }



}

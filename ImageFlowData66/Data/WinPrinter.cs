/*
 * Per-output printer row: OutputId is both key and foreign key to Output. Its pages link back
 * through WinPrinterPage.WinPrinterId, where unique indexes allow each page number and each name
 * only once per printer.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

public class WinPrinter
{
    public WinPrinter()
    {
        WinPrinterPages = new HashSet<WinPrinterPage>();
    }

    [Key]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid OutputId { get; set; }

    public int? PrintMode { get; set; }

    public string? PrinterName { get; set; }

    public byte? OrderPrintType { get; set; }

    [ForeignKey("OutputId")]
    public virtual Output? Output { get; set; }

    public virtual ICollection<WinPrinterPage> WinPrinterPages { get; set; }
}

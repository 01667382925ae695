/*
 * Principal entity for an output target. It references one MinilabModel, may own one
 * OrderController row and one WinPrinter row keyed by its Id, and has collections of
 * ChannelLookups and Printers.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData65.Data;

public class Output
{
    public Output()
    {
        ChannelLookups = new HashSet<ChannelLookup>();
        Printers = new HashSet<Printer>();
    }

    /// <summary>
    /// No [Key] attribute is needed here, because EF Core picks Id as the primary key by naming
    /// convention.
    /// </summary>
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid MinilabModelId { get; set; }

    public string Name { get; set; }

    public string PcName { get; set; }

    public bool IsEnabled { get; set; }

    public string Folder { get; set; }

    public int? PrintCount { get; set; }

    public int? Options { get; set; }

    public byte? ReversePrint { get; set; }

    [ForeignKey("MinilabModelId")]
    public virtual MinilabModel MinilabModel { get; set; }

    public virtual OrderController OrderController { get; set; }

    public virtual WinPrinter WinPrinter { get; set; }

    public virtual ICollection<ChannelLookup> ChannelLookups { get; set; }

    public virtual ICollection<Printer> Printers { get; set; }
}

/*
 * EF entity for an input, keyed by Id and tied to its MinilabModel through MinilabModelId. Each
 * one-to-one navigation points at a settings row keyed by this same Id, so an input has at most
 * one row of each kind.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data;

public class Input
{
    public Input()
    {
        // Starting with an empty set means a new Input never has a null ChannelLookups.
        ChannelLookups = new HashSet<ChannelLookup>();
    }

    [Key]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid MinilabModelId { get; set; }

    public string? Name { get; set; }

    public bool IsEnabled { get; set; }

    public string? Folder { get; set; }

    public int? PrintCount { get; set; }

    public string? ArchiveFolder { get; set; }

    public byte? ArchiveMode { get; set; }

    public int? Options { get; set; }

    public virtual ICollection<ChannelLookup> ChannelLookups { get; set; }

    public virtual FujiC8Input? FujiC8Input { get; set; }

    public virtual HotFolder? HotFolder { get; set; }

    public virtual HotFolderSize? HotFolderSize { get; set; }

    [ForeignKey("MinilabModelId")]
    public virtual MinilabModel? MinilabModel { get; set; }

    public virtual NHotFolder? NHotFolder { get; set; }

    public virtual Pdf? Pdf { get; set; }
}

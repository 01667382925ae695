/*
 * Entity for a row that pairs one Input with one Output and stores input-side and output-side
 * width, length, surface, border and channel values, plus a printer name, all as strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData65.Data;

public class ChannelLookup
{
    [Column(TypeName ="UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName ="UNIQUEIDENTIFIER")]
    public Guid InputId { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid OutputId { get; set; }

    public string WidthIn { get; set; }

    public string LengthIn { get; set; }

    public string SurfaceIn { get; set; }

    public string BorderIn { get; set; }

    public string ChannelIn { get; set; }

    public string ChannelOut { get; set; }

    public string WidthOut { get; set; }

    public string LengthOut { get; set; }

    public string SurfaceOut { get; set; }

    public string BorderOut { get; set; }

    public string PrinterName { get; set; }

    /// <summary>
    /// Both foreign keys are non-nullable Guids, so a row can only be saved when it points at an
    /// existing Output and Input.
    /// </summary>
    [ForeignKey("OutputId")]
    public virtual Output Output { get; set; }

    [ForeignKey("InputId")]
    public virtual Input Input { get; set; }
}

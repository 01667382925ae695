/*
 * Holds one row that links an input to an output and stores optional text values for width,
 * length, surface, border and channel on the in side and the out side, plus a printer name. Any
 * saved change to such a row empties DataV66.CachedLookups.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data
{
    public class ChannelLookup
    {
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }

        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid InputId { get; set; }

        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid OutputId { get; set; }
        /// <summary>
        /// Each of these values is a nullable string, so null means not set, and nothing here
        /// checks the text.
        /// </summary>
        public string? WidthIn { get; set; }
        public string? LengthIn { get; set; }
        public string? SurfaceIn { get; set; }
        public string? BorderIn { get; set; }
        public string? ChannelIn { get; set; }
        public string? ChannelOut { get; set; }
        public string? WidthOut { get; set; }
        public string? LengthOut { get; set; }
        public string? SurfaceOut { get; set; }
        public string? BorderOut { get; set; }
        public string? PrinterName { get; set; }

        /// <summary>
        /// These attributes bind the Output and Input navigations to the OutputId and InputId
        /// columns.
        /// </summary>
        [ForeignKey("OutputId")]
        public virtual Output? Output { get; set; }
        [ForeignKey("InputId")]
        public virtual Input? Input { get; set; }
    }
}

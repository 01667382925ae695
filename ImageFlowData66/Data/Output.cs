/*
 * Holds one output row: its minilab model link, name, PC name, folder, enabled state, option flags
 * and reverse print flag. Navigations lead to its order controller, Windows printer, channel
 * lookups, printers and Sld3000 pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData66.Data
{
    public class Output
    {       
        /// <summary>
        /// The collections start empty, so a new Output never has null lists.
        /// </summary>
        public Output()
        {
            ChannelLookups = new HashSet<ChannelLookup>();
            Printers = new HashSet<Printer>();
            Sld3000Pages = new HashSet<Sld3000Page>();
        }

        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }

        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid MinilabModelId { get; set; }
        public string? Name { get; set; }
        public string? PcName { get; set; }
        public bool IsEnabled { get; set; }
        public string? Folder { get; set; }
        public int? PrintCount { get; set; }
        /// <summary>
        /// Options stores OutputOption flags as an int. ReversePrint is written as 1 or 0 by the
        /// order controller update.
        /// </summary>
        public int? Options { get; set; }
        public byte? ReversePrint { get; set; }

        [ForeignKey("MinilabModelId")]
        public virtual MinilabModel? MinilabModel { get; set; }
        public virtual OrderController? OrderController { get; set; }
        public virtual WinPrinter? WinPrinter { get; set; }

        public virtual ICollection<ChannelLookup> ChannelLookups { get; set; }
        public virtual ICollection<Printer> Printers { get; set; }
        public virtual ICollection<Sld3000Page> Sld3000Pages { get; set; }

    }
}

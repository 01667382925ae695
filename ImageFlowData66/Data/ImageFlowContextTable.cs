/*
 * Declares the context's tables, one DbSet per entity type, which the data methods query, for
 * example OrderControllers, Printers and WinPrinterPages in the order controller code. Saving
 * changes to ChannelLookups, Inputs or Outputs also empties DataV66.CachedLookups through the
 * context's SaveChanges overrides.
 */
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data
{
    public partial class ImageFlowContext : DbContext
    {
        public virtual DbSet<ChannelLookup> ChannelLookups { get; set; }
        public virtual DbSet<DBVersion> DBVersion { get; set; }
        public virtual DbSet<FujiC8Input> FujiC8Inputs { get; set; }
        public virtual DbSet<HotFolder> HotFolders { get; set; }
        public virtual DbSet<HotFolderSize> HotFolderSizes { get; set; }
        public virtual DbSet<Input> Inputs { get; set; }
        public virtual DbSet<MinilabModel> MinilabModels { get; set; }
        public virtual DbSet<NHotFolder> NHotFolders { get; set; }
        public virtual DbSet<OrderController> OrderControllers { get; set; }
        public virtual DbSet<Output> Outputs { get; set; }
        public virtual DbSet<Setting> Settings { get; set; }
        public virtual DbSet<WinPrinter> WinPrinters { get; set; }
        public virtual DbSet<WinPrinterPage> WinPrinterPages { get; set; }
        public virtual DbSet<Pdf> Pdfs { get; set; }
        
        /// <summary>
        /// Printer rows belong to an output by OutputId, and the order controller update trims them
        /// to one per output.
        /// </summary>
        public virtual DbSet<Printer> Printers { get; set; }
        public virtual DbSet<Sld3000Page> Sld3000Pages { get; set; }

    }
}

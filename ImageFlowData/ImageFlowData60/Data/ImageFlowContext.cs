/*
 * Defines the Entity Framework Core model for a SQLite database. ImageFlowContext picks the file
 * to open. The entity classes describe minilab models with their inputs and outputs, per-input and
 * per-output detail rows that share their owner's key, channel lookups between an input and an
 * output, printers with their pages, and loose settings. Each context instance opens the file
 * fixed by its constructor. Version row 1 is seeded into DBVersion, so a database created from
 * this model starts with version 6.0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData60.Data
{
    public class ImageFlowContext : DbContext
    {

        /// <summary>
        /// Fixed at construction and read by OnConfiguring, so an instance never switches files.
        /// </summary>
        private readonly string _dataFile;
        /// <summary>
        /// Shared by every instance in the process; it collects each distinct data file path any
        /// context was built with, in order of first use.
        /// </summary>
        private static readonly List<string> DataFiles = [];
       
        public ImageFlowContext(string dataFile = null)
        {
            // A null, empty or whitespace-only argument selects the default file. If DataDirectory
            // was never set on the AppDomain, GetData returns null, the interpolation turns it
            // into an empty string, and Path.Combine yields just ImageFlowExpress6.db, resolved
            // against the current directory.
            if (string.IsNullOrWhiteSpace(dataFile))
            {
                _dataFile = Path.Combine($"{AppDomain.CurrentDomain.GetData("DataDirectory")}", "ImageFlowExpress6.db");
            }
            else
            {
                _dataFile = dataFile;
            }
          
            // Compared as exact strings, so the same file written with different casing, or as a
            // relative and a full path, is recorded twice.
            if (!DataFiles.Contains(_dataFile))
            {
                DataFiles.Add(_dataFile);
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Seed data for key 1. Date is read from the clock when the model is built, not when
            // the row is inserted.
            modelBuilder.Entity<DBVersion>().HasData(new DBVersion
                {
                    Id = 1,
                    Version = 6.0,
                    Date = DateTime.Now
                }
            );
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        => options.UseSqlite("Data Source=" + _dataFile);

        public virtual DbSet<ChannelLookup> ChannelLookups { get; set; }
        public virtual DbSet<DBVersion> DBVersion { get; set; }
        public virtual DbSet<FujiC8Input> FujiC8Inputs { get; set; }
        public virtual DbSet<HotFolder> HotFolders { get; set; }
        public virtual DbSet<Input> Inputs { get; set; }
        public virtual DbSet<MinilabModel> MinilabModels { get; set; }
        public virtual DbSet<NHotFolder> NHotFolders { get; set; }
        public virtual DbSet<OrderController> OrderControllers { get; set; }
        public virtual DbSet<Output> Outputs { get; set; }
        public virtual DbSet<Setting> Settings { get; set; }
        public virtual DbSet<WinPrinter> WinPrinters { get; set; }
        public virtual DbSet<WinPrinterPage> WinPrinterPages { get; set; }

        public virtual DbSet<Pdf> Pdfs { get; set; }
        public virtual DbSet<Printer> Printers { get; set; }

    }

    /// <summary>
    /// Join row between one Input and one Output; each In field pairs with the Out field of the
    /// same stem. Both foreign keys are required because the Guids are not nullable.
    /// </summary>
    public class ChannelLookup
    {

        /// <summary>
        /// No [Key] here; EF Core takes the property named Id as the key by convention.
        /// </summary>
        [Column(TypeName = "UNIQUEIDENTIFIER")]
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

        [ForeignKey("OutputId")]
        public virtual Output Output { get; set; }
        [ForeignKey("InputId")]
        public virtual Input Input { get; set; }
    }

    /// <summary>
    /// Keyed by Id by convention. OrderController and WinPrinter rows use OutputId as their own
    /// primary key, so an output has at most one of each.
    /// </summary>
    public class Output
    {
        public Output()
        {
            // Collections start empty so new outputs can be filled without null checks. SldPages
            // is not initialized here and stays null unless set or filled by EF.
            this.ChannelLookups = new HashSet<ChannelLookup>();
            this.Printers = new HashSet<Printer>();
        }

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
        public virtual ICollection<SldPage> SldPages { get; set; }
    }

    /// <summary>
    /// FujiC8Input, HotFolder, NHotFolder and Pdf each use InputId as both primary and foreign key,
    /// so an input has at most one of each kind.
    /// </summary>
    public class Input
    {
        public Input()
        {
            this.ChannelLookups = new HashSet<ChannelLookup>();
        }

        [Key]
        [Column(TypeName ="UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName ="UNIQUEIDENTIFIER")]
        public Guid MinilabModelId { get; set; }
        public string Name { get; set; }
        public bool IsEnabled { get; set; }

        public string Folder { get; set; }
        public int? PrintCount { get; set; }
        public string ArchiveFolder { get; set; }
        public byte? ArchiveMode { get; set; }

        public int? Options { get; set; }

        public virtual ICollection<ChannelLookup> ChannelLookups { get; set; }
        public virtual FujiC8Input FujiC8Input { get; set; }
        public virtual HotFolder HotFolder { get; set; }
        /// <summary>
        /// The attribute still applies to MinilabModel below, across the blank line.
        /// </summary>
        [ForeignKey("MinilabModelId")]

        public virtual MinilabModel MinilabModel { get; set; }

        public virtual NHotFolder NHotFolder { get; set; }
        public virtual Pdf Pdf { get; set; }
    }

    /// <summary>
    /// Belongs to one Output through the required OutputId. The SldPages it lists also point to an
    /// output through their own OutputId.
    /// </summary>
    public class Printer
    {
        [Column(TypeName ="UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName ="UNIQUEIDENTIFIER")]
        public Guid OutputId { get; set; }
        [ForeignKey("OutputId")]
        public Output Output { get; set; }
        public string PrinterName { get; set; }
        public string PrinterModel { get; set; }

        public virtual ICollection<SldPage> SldPages { get; set; }
    }

    /// <summary>
    /// The two collections are the inverse side of the MinilabModel navigation that Input and
    /// Output each bind to MinilabModelId.
    /// </summary>
    public class MinilabModel
    {
        public MinilabModel()
        {
            this.Inputs = new HashSet<Input>();
            this.Outputs = new HashSet<Output>();
        }

        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string FolderFilter { get; set; }
        public byte Mode { get; set; }

        public virtual ICollection<Input> Inputs { get; set; }
        public virtual ICollection<Output> Outputs { get; set; }
    }

    public class DBVersion
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public double Version { get; set; }
    }

    public class FujiC8Input
    {

        /// <summary>
        /// Primary key and foreign key at once: the row shares its Input's id.
        /// </summary>
        [Key]
        [Column(TypeName ="UNIQUEIDENTIFIER")]
        public Guid InputId { get; set; }
        public string OrderHeader { get; set; }

        [ForeignKey("InputId")]
        public virtual Input Input { get; set; }
    }

    public class HotFolder
    {
        [Key]
        [Column(TypeName ="UNIQUEIDENTIFIER")]
        public Guid InputId { get; set; }
        public byte? SortMode { get; set; }
        public byte? SortOrder { get; set; }
        public int? WaitTime { get; set; }

        [ForeignKey("InputId")]
        public virtual Input Input { get; set; }
    }

    public class NHotFolder
    {
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid InputId { get; set; }
        public byte? BackprintMode { get; set; }

        [ForeignKey("InputId")]
        public virtual Input Input { get; set; }
    }

    /// <summary>
    /// Per-output settings, keyed by the owning output's id.
    /// </summary>
    public class OrderController
    {
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid OutputId { get; set; }
        public string IdPreset { get; set; }
        public bool Monitor { get; set; }
        public bool? HasUpper  { get; set; }
        public int? Delay { get; set; }
        public byte? FilenameMode { get; set; }
        public byte? OrderIdMode { get; set; }

        [ForeignKey("OutputId")]
        public virtual Output Output { get; set; }
    }
    public class Setting
    {
        [Column(TypeName ="UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        /// <summary>
        /// C# forbids a member named like its enclosing class, so the property is Setting1 while
        /// the column keeps the name Setting.
        /// </summary>
        [Column("Setting")]
        public string Setting1 { get; set; }
        public string Value { get; set; }
    }

    public class WinPrinter
    {
        public WinPrinter()
        {
            this.WinPrinterPages = new HashSet<WinPrinterPage>();
        }

        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid OutputId { get; set; }
        public int? PrintMode { get; set; }
        public string PrinterName { get; set; }
        public byte? OrderPrintType { get; set; }

        [ForeignKey("OutputId")]
        public virtual Output Output { get; set; }
        /// <summary>
        /// Pages point back through WinPrinterPage.WinPrinterId, which EF matches by convention to
        /// this table's key, OutputId.
        /// </summary>
        public virtual ICollection<WinPrinterPage> WinPrinterPages { get; set; }
    }

    /// <summary>
    /// Within one WinPrinter, both Name and PageNumber must be unique; the same name or number may
    /// recur under another printer. SaveChanges fails if a duplicate pair is inserted.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Index(nameof(Name), nameof(WinPrinterId), IsUnique = true)]
    [Microsoft.EntityFrameworkCore.Index(nameof(PageNumber), nameof(WinPrinterId), IsUnique = true)]
    public class WinPrinterPage
    {
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }

        public int PageNumber { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable System.Printing enums, stored by EF Core as their underlying integer values.
        /// </summary>
        public System.Printing.Duplexing? Duplex { get; set; }
        public System.Printing.PageBorderless? Borderless { get; set; }
        /// <summary>
        /// Raw bytes stored as a SQLite blob; nothing in this model interprets them.
        /// </summary>
        public byte[] DevModeBytes { get; set; }

        public double Width96 { get; set; }
        public double RealHeight96 { get; set; }

        public double RealWidth96 { get; set; }
        public double Height96 { get; set; }
        public double? ImageWidthIn { get; set; }

        public double? ImageHeightIn { get; set; }

        public double Dpi { get; set; }

        public int Schema { get; set; }

        // Foreign key for WinPrinter
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid WinPrinterId { get; set; }
        public WinPrinter WinPrinter { get; set; }
    }

    public class Pdf
    {
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid InputId { get; set; }
        public int? Crop { get; set; }
        public int? Dpi { get; set; }
        public byte? Cm { get; set; }
        public string Profile { get; set; }

        [ForeignKey("InputId")]
        public virtual Input Input { get; set; }
    }

    /// <summary>
    /// No [ForeignKey] attributes here. OutputId and PrinterId are matched to the Output and
    /// Printer navigations by naming convention. Both are required because the Guids are not
    /// nullable. The context has no DbSet for this type; it enters the model through the SldPages
    /// collections of Output and Printer.
    /// </summary>
    public class SldPage
    {
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid OutputId { get; set; }
        public Output Output { get; set; }

        [Column(TypeName ="UNIQUEIDENTIFIER")]
        public Guid PrinterId { get; set; }
        public Printer Printer { get; set; }

        public int PageNumber { get; set; }
        public string Name { get; set; }
        public double Width { get; set; }
        public double Length { get; set; }
    }
}

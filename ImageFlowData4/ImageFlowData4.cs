/*
 * Maps an image-routing configuration stored in a single SQLite file through Entity Framework
 * Core. The context picks the database path when it is constructed and turns it into the
 * connection string when EF configures itself. It also records each distinct path in a static list
 * that every instance shares. Input and Output rows are the hubs: ChannelLookup rows pair one
 * Input with one Output, and per-input or per-output settings rows reuse the owner's Guid as their
 * own key. Inputs and Outputs also point by Name to a MinilabModel row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace ImageFlowData4
{
    /// <summary>
    /// Nothing is mapped by hand, so every table, key and relation comes from EF conventions and
    /// the attributes on the model classes below.
    /// </summary>
    public class ImageFlowVer4Context : DbContext
    {
        /// <summary>
        /// Holds the resolved database path and stays fixed for the instance's lifetime, so every
        /// connection this context opens targets the same file.
        /// </summary>
        private readonly string _dataFile;

        /// <summary>
        /// A null, empty or whitespace-only argument selects the default file, so passing "  "
        /// behaves the same as passing nothing.
        /// </summary>
        public ImageFlowVer4Context(string dataFile = null)
        {
            if (string.IsNullOrWhiteSpace(dataFile))
            {
                // Takes the folder from the app domain's DataDirectory entry; if that entry is
                // unset, the interpolation adds no folder and the file name is resolved against
                // the working directory.
                _dataFile = System.IO.Path.Combine($"{AppDomain.CurrentDomain.GetData("DataDirectory")}",
                    "ImageFlowExpress6.db");
            }
            else
            {
                _dataFile = dataFile;
            }

            // The check keeps the static list free of duplicates, so ten contexts opened on one
            // path add one entry.
            if (!DataFiles.Contains(_dataFile))
                DataFiles.Add(_dataFile);
        }

        /// <summary>
        /// Left empty, so the model is built only from conventions and data annotations; any fluent
        /// configuration would go here.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
        }
        /// <summary>
        /// EF calls this before first use of the context, so the path chosen in the constructor is
        /// already fixed when the connection string is built.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder options)
            => options.UseSqlite("Data Source=" + _dataFile);

        /// <summary>
        /// By EF convention each set's property name becomes its table name, so renaming a property
        /// here, such as Inputs, changes which table is queried.
        /// </summary>
        public virtual DbSet<ChannelLookup> ChannelLookup { get; set; }
        public virtual DbSet<D700> D700 { get; set; }
        public virtual DbSet<D700Lookup> D700Lookup { get; set; }
        public virtual DbSet<D700Media> D700Media { get; set; }
        public virtual DbSet<D700Sizes> D700Sizes { get; set; }
        public virtual DbSet<DBVersion> DBVersions { get; set; }
        public virtual DbSet<FujiC8Input> FujiC8Input { get; set; }
        public virtual DbSet<HotFolder> HotFolder { get; set; }
        public virtual DbSet<Input> Inputs { get; set; }
        public virtual DbSet<MinilabModel> MinilabModels { get; set; }
        public virtual DbSet<NHotFolder> NHotFolder { get; set; }
        public virtual DbSet<OrderController> OrderController { get; set; }
        public virtual DbSet<Output> Outputs { get; set; }
        public virtual DbSet<Setting> Settings { get; set; }
        public virtual DbSet<WinPrinter> WinPrinters { get; set; }

        public virtual DbSet<WinPrinterPage> WinPrinterPages { get; set; }

        public virtual DbSet<Pdf> Pdfs { get; set; }

        /// <summary>
        /// Static and therefore shared by every context instance in the process; it is only ever
        /// appended to in this class.
        /// </summary>
        private static readonly List<string> DataFiles = new();
    }

    #region models

    /// <summary>
    /// Translates the width, length, surface, border and channel values seen on an Input into the
    /// values to send to an Output; every value is kept as nullable text.
    /// </summary>
    public class ChannelLookup
    {
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Input_Id { get; set; }
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Output_Id { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? WidthIn { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? LengthIn { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? SurfaceIn { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? BorderIn { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? ChannelIn { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? ChannelOut { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? WidthOut { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? LengthOut { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? SurfaceOut { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? BorderOut { get; set; }
        /// <summary>
        /// The explicit foreign key names are needed because the underscore spelling Output_Id does
        /// not match the OutputId that convention would look for.
        /// </summary>
        [ForeignKey("Output_Id")]
        public virtual Output Output { get; set; }
        [ForeignKey("Input_Id")]
        public virtual Input Input { get; set; }

    }
    /// <summary>
    /// Collections are created empty in the constructor so code can add children to a new Output
    /// without null checks.
    /// </summary>
    public class Output
    {
        public Output()
        {
            ChannelLookups = new HashSet<ChannelLookup>();
            D700 = new HashSet<D700>();
        }

        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Name { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Model { get; set; }
        public int Mode { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Folder { get; set; }
        public int? PrintCount { get; set; }
        public int? OPTIONS { get; set; }
        public byte? ReversePrint { get; set; }
        public virtual ICollection<ChannelLookup> ChannelLookups { get; set; }
        public virtual ICollection<D700> D700 { get; set; }

        /// <summary>
        /// Name serves both as the label and as the foreign key into MinilabModel's string key, so
        /// a non-null Name must match an existing model name.
        /// </summary>
        [ForeignKey("Name")]
        public virtual MinilabModel MinilabModel { get; set; }
        /// <summary>
        /// These one-to-one dependents use this Output's Id as their primary key, so an Output has
        /// at most one of each.
        /// </summary>
        public virtual OrderController OrderController { get; set; }
        public virtual WinPrinter WinPrinter { get; set; }
    }
    /// <summary>
    /// Each settings dependent below (FujiC8Input, HotFolder, NHotFolder, Pdf) is keyed by InputId,
    /// so an Input can own at most one row of each kind.
    /// </summary>
    public class Input
    {
        public Input()
        {
            ChannelLookups = new HashSet<ChannelLookup>();
        }

        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Name { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Model { get; set; }
        public int Mode { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Folder { get; set; }
        public int? PrintCount { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? ArchiveFolder { get; set; }
        public byte? Delete { get; set; }
        public int? OPTIONS { get; set; }

        public ICollection<ChannelLookup> ChannelLookups { get; set; }

        public FujiC8Input FujiC8Input { get; set; }
        public HotFolder HotFolder { get; set; }

        /// <summary>
        /// As on Output, the Name column is the link to MinilabModel.
        /// </summary>
        [ForeignKey("Name")]
        public MinilabModel MinilabModel { get; set; }
        public NHotFolder NHotFolder { get; set; }

        public Pdf Pdf { get; set; }

    }
    /// <summary>
    /// Holds one printer configuration attached to an Output through OutputId, and its lookup rows
    /// hold per-media, per-size border settings.
    /// </summary>
    public class D700
    {
        public D700()
        {
            D700Lookup = new HashSet<D700Lookup>();
        }

        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid OutputId { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? PrinterName { get; set; }
        [Column(TypeName = "SMALLINT")]
        public short? QualityLevel { get; set; }
        public bool? AutoFit { get; set; }
        public bool? AutoFitAlong { get; set; }
        public bool? AllowSubst { get; set; }
        public byte? IdPrint { get; set; }

        [ForeignKey("OutputId")]
        public virtual Output Output { get; set; }
        public virtual ICollection<D700Lookup> D700Lookup { get; set; }
    }
    /// <summary>
    /// D700Id and D700MediaId match their navigations by convention, but D700SizeId does not match
    /// the D700Sizes navigation, which would expect D700SizesId, so it carries an explicit
    /// attribute.
    /// </summary>
    public class D700Lookup
    {
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid D700Id { get; set; }
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid D700MediaId { get; set; }
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid D700SizeId { get; set; }
        [Column(TypeName = "SMALLINT")]
        public short? BorderL { get; set; }
        [Column(TypeName = "SMALLINT")]
        public short? BorderB { get; set; }
        [Column(TypeName = "SMALLINT")]
        public short? BorderR { get; set; }
        [Column(TypeName = "SMALLINT")]
        public short? BorderT { get; set; }
        public bool? IsSelected { get; set; }

        public virtual D700 D700 { get; set; }
        [ForeignKey("D700SizeId")]
        public virtual D700Sizes D700Sizes { get; set; }
        public virtual D700Media D700Media { get; set; }
    }
    /// <summary>
    /// Surface is the only text column here declared non-nullable.
    /// </summary>
    public class D700Media
    {
        public D700Media()
        {
            D700Lookup = new HashSet<D700Lookup>();
        }

        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string Surface { get; set; }
        public long SurfaceNumber { get; set; }
        public virtual ICollection<D700Lookup> D700Lookup { get; set; }
    }
    public class D700Sizes
    {
        public D700Sizes()
        {
            D700Lookup = new HashSet<D700Lookup>();
        }

        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        [Column(TypeName = "SMALLINT")]
        public short Width { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Description { get; set; }
        public bool? IsSelected { get; set; }

        public virtual ICollection<D700Lookup> D700Lookup { get; set; }
    }
    /// <summary>
    /// The string Name is the primary key, so two models cannot share a name, and renaming one
    /// breaks the Name link held by Inputs and Outputs.
    /// </summary>
    public class MinilabModel
    {
        public MinilabModel()
        {
            Inputs = new HashSet<Input>();
            Outputs = new HashSet<Output>();
        }
        [Key]
        [Column(TypeName = "NAVARCHAR")]
        public string Name { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Type { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? FolderFilter { get; set; }

        public byte Mode { get; set; }

        public virtual ICollection<Input> Inputs { get; set; }
        public virtual ICollection<Output> Outputs { get; set; }
    }
    /// <summary>
    /// The long Id becomes the key by convention; Date and Version are both non-nullable.
    /// </summary>
    public class DBVersion
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public double Version { get; set; }
    }
    /// <summary>
    /// Shares its primary key with the owning Input, which makes the relation one-to-one.
    /// </summary>
    public class FujiC8Input
    {
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid InputId { get; set; }
        public int? Backprint { get; set; }
        public byte? Clear { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? OrderHeader { get; set; }

        [ForeignKey("InputId")]
        public virtual Input Input { get; set; }
    }
    /// <summary>
    /// Keyed the same way as FujiC8Input, so an Input can have at most one HotFolder row.
    /// </summary>
    public class HotFolder
    {
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid InputId { get; set; }
        public byte? SortMode { get; set; }
        public byte? SortOrder { get; set; }
        public int? WaitTime { get; set; }
        [Column(TypeName = "SMALLINT")]
        public short? DeleteImages { get; set; }
        public int? SplitJobSize { get; set; }

        [ForeignKey("InputId")]
        public virtual Input Input { get; set; }
    }
    /// <summary>
    /// A second hot-folder settings table, also keyed by InputId, so one Input can carry both kinds
    /// at once.
    /// </summary>
    public class NHotFolder
    {
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid InputId { get; set; }
        public byte? BackprintMode { get; set; }
        public byte? DeleteMode { get; set; }
        public int? SplitJobSize { get; set; }

        [ForeignKey("InputId")]
        public virtual Input Input { get; set; }
    }
    /// <summary>
    /// Keyed by its Output's Id, giving each Output at most one row of these queue and naming
    /// options.
    /// </summary>
    public class OrderController
    {
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid OutputId { get; set; }
        public byte? UseQueue { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? QServerName { get; set; }
        public int? QPort { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? IdPreset { get; set; }
        public int? Delay { get; set; }
        public byte? FilenameMode { get; set; }
        public byte? OrderIdMode { get; set; }

        [ForeignKey("OutputId")]
        public virtual Output Output { get; set; }
    }
    /// <summary>
    /// Stores free-form name and value pairs, each identified by a Guid.
    /// </summary>
    public class Setting
    {
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        /// <summary>
        /// The property cannot be called Setting because a C# member may not share its enclosing
        /// type's name, so the column name is restored through the attribute.
        /// </summary>
        [Column("Setting", TypeName = "NAVARCHAR")]
        public string? Setting1 { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Value { get; set; }
    }
    /// <summary>
    /// Keyed by Output_Id, so each Output has at most one Windows printer configuration; its pages
    /// hang off the same Guid.
    /// </summary>
    public class WinPrinter
    {
        public WinPrinter()
        {
            WinPrinterPages = new HashSet<WinPrinterPage>();
        }

        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Output_Id { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? MinilabName { get; set; }
        public int? PrintMode { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? PrinterName { get; set; }
        public byte? OrderPrintType { get; set; }
        [ForeignKey("Output_Id")]
        public virtual Output Output { get; set; }
        public ICollection<WinPrinterPage> WinPrinterPages { get; set; }
    }
    /// <summary>
    /// Each page carries its own Guid key, while OutputId groups all pages belonging to one output.
    /// </summary>
    public class WinPrinterPage
    {
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        public int SchemaNumber { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Name { get; set; }
        /// <summary>
        /// The raw bytes are stored unchanged as a blob column.
        /// </summary>
        public byte[]? DevMode { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? PrinterName { get; set; }
        public byte? PageMode { get; set; }
        public int Channel { get; set; }
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid OutputId { get; set; }
        [ForeignKey("OutputId")]
        public virtual Output Output { get; set; }
        /// <summary>
        /// A WinPrinter's key is its Output_Id, so OutputId links the page to its WinPrinter as
        /// well as to its Output.
        /// </summary>
        [ForeignKey("OutputId")]
        public virtual WinPrinter WinPrinter { get; set; }
    }

    /// <summary>
    /// Keyed by InputId like the other input settings tables, so each Input has at most one Pdf row
    /// of crop, resolution and profile values.
    /// </summary>
    public class Pdf
    {
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid InputId { get; set; }
        public int? Crop { get; set; }
        public int? Dpi { get; set; }
        public byte? Cm { get; set; }
        [Column(TypeName = "NAVARCHAR")]
        public string? Profile { get; set; }

        [ForeignKey("InputId")]
        public virtual Input Input { get; set; }
    }

    #endregion
}

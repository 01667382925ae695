/*
 * EF Core context over a SQLite file that maps the entities in this folder and seeds the version
 * row and the minilab model list. The constructor fixes the file path first, because OnConfiguring
 * reads it whenever EF needs a connection. The first construction for a given path in the process
 * calls EnsureCreated, which builds the schema and inserts the seed rows only if the database does
 * not exist yet. Later contexts for the same path skip that step.
 */
using ImageFlowData65.Data;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ImageFlowData65.Data

{
    public class ImageFlowContext : DbContext
    {
        private readonly string _dataFile;
        /// <summary>
        /// Process-wide list of paths already passed to EnsureCreated, shared by every instance so
        /// that the call runs once per distinct path string; two spellings of the same file count
        /// as different paths.
        /// </summary>
        private static readonly List<string> DataFiles = new List<string>();

        public ImageFlowContext(string dataFile = null)
        {
            // With no path given, the database file name is joined to the AppDomain's
            // "DataDirectory" data value.
            if (string.IsNullOrWhiteSpace(dataFile))
                _dataFile = Path.Combine($"{AppDomain.CurrentDomain.GetData("DataDirectory")}", "ImageFlowExpress65.db");
            else
                _dataFile = dataFile;
            if (!DataFiles.Contains(_dataFile))
            {
                DataFiles.Add(_dataFile);
                // This must come after _dataFile is set, because touching Database triggers
                // OnConfiguring. An existing file is left as it is, so new tables or seed rows are
                // not added to it.
                this.Database.EnsureCreated();
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // HasData rows need explicit keys. Date is read from the clock when the model is built
            // and is not a fixed value.
            modelBuilder.Entity<DBVersion>().HasData(new DBVersion { Id = 1, Version = 6.50, Date = DateTime.Now });
            // Fixed Guids keep these model rows identical in every created database, so Input and
            // Output rows can reference them by MinilabModelId.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("09070DCE-47A4-437D-AEE3-134A3190E0F8"), Name = "SLD Controller", FolderFilter = "*.*", Mode = (byte)2, Type = "7" });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("E7573EFE-6E08-4A32-AD06-03779D9DB71A"), Name = "Noritsu Net Terminal mode", FolderFilter = "o*", Mode = (byte)2, Type = "D" });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("21CAB4B0-82B0-406F-ABBC-952A097CDE2F"), Name = "Hotfolder", FolderFilter = "*.*", Mode = (byte)1, Type = "Z" });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("6B7975AB-0184-4F70-B25E-0754F93F9477"), Name = "Windows Printer", FolderFilter = "*.i", Mode = (byte)2, Type = "W" });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("94B4D659-596A-4A91-B3B1-678BD176BC0C"), Name = "Noritsu Hot Folder", FolderFilter = "*.r", Mode = (byte)1, Type = "H" });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("AC32520C-278E-4AF9-B178-10B9111B3099"), Name = "Surelab Order Controller", FolderFilter = "o*", Mode = (byte)2, Type = "S" });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("DC6430C7-3682-4E63-9A96-84FC24BFBA7F"), Name = "Pdf", FolderFilter = "*.pdf", Mode = (byte)1, Type = "A" });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("E23A9717-FE9C-4824-A36B-20D2AA798FA2"), Name = "ImageflowXML", FolderFilter = "*.", Mode = 1, Type = "M" });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("F85D66B2-FE42-410C-B269-7BBA2B2C507B"), Name = "FujiC8", FolderFilter = "end.txt", Mode = 1, Type = "F" });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel { Id = Guid.Parse("7395290C-6DA3-42F2-BBA1-D5EBF40303A1"), Name = "HotfolderSize", FolderFilter = "*.*", Mode = 1, Type = "Y" });
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options) =>
            options.UseSqlite("Data Source=" + _dataFile);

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
        public virtual DbSet<Printer> Printers { get; set; }
    }
}

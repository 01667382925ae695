/*
 * Configures the SQLite context. OnModelCreating seeds one DBVersion row and eleven MinilabModel
 * rows, and OnConfiguring points the provider at the data file chosen in the constructor. Seeded
 * rows are written when the database is created, for example by the EnsureCreated call the
 * constructor makes when the file is missing. Each seeded model has a fixed Id, a name, a folder
 * filter pattern, a Mode of 1 or 2 and a one-character Type, and no two models share a Type.
 */
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data
{
    public partial class ImageFlowContext : DbContext
    {
        /// <summary>
        /// HasData needs explicit key values, so every seeded row states its Id. These keys are the
        /// same in every database built from this model, which lets Output.MinilabModelId refer to
        /// a model by a known Guid.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The single DBVersion row has Id 1 and Version 6.6. Its Date is the clock time at
            // which the model is built, not a fixed value.
            modelBuilder.Entity<DBVersion>().HasData(new DBVersion
                                                         {
                                                             Id = 1,
                                                             Version = 6.6,
                                                             Date = DateTime.Now
                                                         });

            // The first two models, SLD Controller and SLD3000 Controller, differ only in Id, name
            // and Type. Both use Mode 2 with the *.* pattern.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("09070DCE-47A4-437D-AEE3-134A3190E0F8"),
                                                                Name = "SLD Controller",
                                                                FolderFilter = "*.*",
                                                                Mode = 2,
                                                                Type = "7"
                                                            });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("bfd53e4f-109b-4778-aa73-29765da77648"),
                                                                Name = "SLD3000 Controller",
                                                                FolderFilter = "*.*",
                                                                Mode = 2,
                                                                Type = "8"
                                                            });
            // This model and the Surelab one both filter with o*, a pattern for names starting
            // with o.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("E7573EFE-6E08-4A32-AD06-03779D9DB71A"),
                                                                Name = "Noritsu Net Terminal mode",
                                                                FolderFilter = "o*",
                                                                Mode = 2,
                                                                Type = "D"
                                                            });
            // Hotfolder and HotfolderSize both use Mode 1 with *.*, so only their name and Type
            // tell them apart.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("21CAB4B0-82B0-406F-ABBC-952A097CDE2F"),
                                                                Name = "Hotfolder",
                                                                FolderFilter = "*.*",
                                                                Mode = 1,
                                                                Type = "Z"
                                                            });
            // The Windows Printer model filters on the i extension.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("6B7975AB-0184-4F70-B25E-0754F93F9477"),
                                                                Name = "Windows Printer",
                                                                FolderFilter = "*.i",
                                                                Mode = 2,
                                                                Type = "W"
                                                            });
            // Noritsu Hot Folder takes the r extension and, unlike the Noritsu Net Terminal entry,
            // uses Mode 1.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("94B4D659-596A-4A91-B3B1-678BD176BC0C"),
                                                                Name = "Noritsu Hot Folder",
                                                                FolderFilter = "*.r",
                                                                Mode = 1,
                                                                Type = "H"
                                                            });
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("AC32520C-278E-4AF9-B178-10B9111B3099"),
                                                                Name = "Surelab Order Controller",
                                                                FolderFilter = "o*",
                                                                Mode = 2,
                                                                Type = "S"
                                                            });
            // From here on every model uses Mode 1. Pdf filters on the pdf extension.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("DC6430C7-3682-4E63-9A96-84FC24BFBA7F"),
                                                                Name = "Pdf",
                                                                FolderFilter = "*.pdf",
                                                                Mode = 1,
                                                                Type = "A"
                                                            });
            // ImageflowXML has the pattern *., which has nothing after the dot.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("E23A9717-FE9C-4824-A36B-20D2AA798FA2"),
                                                                Name = "ImageflowXML",
                                                                FolderFilter = "*.",
                                                                Mode = 1,
                                                                Type = "M"
                                                            });
            // FujiC8 gives a fixed file name, end.txt, instead of a wildcard pattern.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("F85D66B2-FE42-410C-B269-7BBA2B2C507B"),
                                                                Name = "FujiC8",
                                                                FolderFilter = "end.txt",
                                                                Mode = 1,
                                                                Type = "F"
                                                            });

            // HotfolderSize is the eleventh seeded model. Adding another one needs a new fixed
            // Guid and, to keep Types distinct, a Type letter not used yet.
            modelBuilder.Entity<MinilabModel>().HasData(new MinilabModel
                                                            {
                                                                Id = Guid.Parse("7395290C-6DA3-42F2-BBA1-D5EBF40303A1"),
                                                                Name = "HotfolderSize",
                                                                FolderFilter = "*.*",
                                                                Mode = 1,
                                                                Type = "Y"
                                                            });
        }

        /// <summary>
        /// _dataFile is assigned in the constructor before EnsureCreated runs, so the first
        /// connection already uses the chosen path. That path is either the given dataFile or
        /// ImageFlowExpress66.db under the DataDirectory value.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder options)
            => options.UseSqlite($"Data Source=" + _dataFile);
    }
}

/*
 * Maps a SQLite file given by path to a small Entity Framework Core model holding only the
 * DBVersion table and minilab models. The DbSet names and entity shapes match the DBVersion and
 * MinilabModels of ImageFlowContext. This model has no navigation collections.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ImageFlowData.DbVersion
{
    public class ImageFlowVersionContext : DbContext
    {
        private string _dataFile;

        public ImageFlowVersionContext(string dataFile)
        {
            // The path is appended to the connection string unquoted; a null path gives "Data
            // Source=" with nothing after it.
            _dataFile = dataFile;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseSqlite("Data Source=" + _dataFile);


        public virtual DbSet<DBVersion> DBVersion { get; set; }
        public virtual DbSet<MinilabModel> MinilabModels { get; set; }

        
    }

   public class DBVersion
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public double Version { get; set; }
    }

    public class MinilabModel
    {
        public MinilabModel() { }
        /// <summary>
        /// The explicit key attribute and column type make Id the primary key, declared as
        /// UNIQUEIDENTIFIER instead of the provider's default type.
        /// </summary>
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string FolderFilter { get; set; }
        public byte Mode { get; set; }

    }
}

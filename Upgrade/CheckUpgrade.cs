/*
 * Decides at startup whether older data must be carried into the 6.6 SQLite data file, and
 * restores a chosen backup file into it. CheckIfUpgrade treats a 6.6 file that already holds any
 * input or output row as finished. Otherwise it creates the file first if it is absent, then hands
 * off to UpgradePreviousData, which migrates the newest older file found beside it. Restore reads
 * a backup's version through GetVersion and routes it to the matching upgrader or restorer.
 * ImageFlowVersionContext is a minimal SQLite context over any file path, used here to probe
 * version and input/output tables.
 */
using IfCommonData.Upgrade;
using ImageFlowData66.Data;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Upgrade
{
    public class CheckUpgrade
    {
        private ILogger _logger;
        public CheckUpgrade(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns a single successful report with an empty message when no migration is needed;
        /// otherwise it returns whatever the chosen upgrader returns.
        /// </summary>
        public async Task<IList<UpgradeReport>> CheckIfUpgrade() 
        {


            // Restore builds the same path in the same way, and both must stay in step so that
            // upgrades and restores land in the same file.
            var dataFile66 = Path.Combine($"{AppDomain.CurrentDomain.GetData("DataDirectory")}", "ImageFlowExpress66.db");
            if (File.Exists(dataFile66))
            {
                await using (var ifContext = new ImageFlowVersionContext(dataFile66))
                {
                    // Any existing input row means the 6.6 file is already in use, so older data
                    // is not migrated over it; the output check below does the same for outputs.
                    var inputs = await ifContext.Inputs.AnyAsync();
                    if (inputs)
                    {
                        return new List<UpgradeReport>()
                                {
                                    new UpgradeReport(string.Empty, true)
                                };
                    }
                    var outputs = await ifContext.Outputs.AnyAsync();
                    if (outputs)
                        {
                        return new List<UpgradeReport>()
                                {
                                    new UpgradeReport(string.Empty, true)
                                };
                    }
                    // A 6.6 file that exists but has no inputs or outputs is still treated as a
                    // migration target.
                    return await UpgradePreviousData(dataFile66);
                }

            }
            else
            {
                // The full data context is used here rather than the version context, so
                // EnsureCreatedAsync builds the complete 6.6 schema before older data is copied
                // into it.
                await using (var ifContext = new ImageFlowContext(dataFile66))
                {
                    await ifContext.Database.EnsureCreatedAsync();
                    return await UpgradePreviousData(dataFile66);
                }

            }

        }

        /// <summary>
        /// Returns the newest version row by Date. It queries the DBVersions set first and the
        /// DBVersion set second, so a file is probed against both layouts. Errors from the first
        /// query are logged and errors from the second are ignored; null means neither query gave a
        /// row.
        /// </summary>
        private async Task<double?> GetVersion(string fileName)
        {
            await using (var versionContext = new ImageFlowVersionContext(fileName))
            {
                double? result = null;
                try
                {
                    var version = await versionContext.DBVersions
                        .OrderByDescending(p => p.Date)
                        .FirstOrDefaultAsync();
                    result = version?.Version;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "{message}", "Getting version");
                }
                // A version found through the first set wins, so the second query runs only when
                // the first failed or returned no rows.
                if (result.HasValue)
                    return result;
                try
                {
                    var version = await versionContext.DBVersion
                        .OrderByDescending(p => p.Date)
                        .FirstOrDefaultAsync();
                    result = version?.Version;
                }
                catch (Exception)
                {

                }
                return result;

            }
        }
        /// <summary>
        /// Routes a backup to the handler for its stored version. A missing file throws
        /// NullReferenceException instead of returning a report, so callers must catch it.
        /// </summary>
        public async Task<IList<UpgradeReport>> Restore(string restoreFileName)
        {
            if (!File.Exists(restoreFileName))
            {
                throw new NullReferenceException("Missing file");
            }
            await using (var ifContext = new ImageFlowVersionContext(restoreFileName))
            {
                var version = await GetVersion(restoreFileName);
                // Null covers a file GetVersion could not read, a file without either version
                // table, and version tables with no rows.
                if (!version.HasValue)
                {
                    return new List<UpgradeReport>()
                    {
                        new UpgradeReport("Invalid file", false)
                    };
                }
                var dataFile66 = Path.Combine($"{AppDomain.CurrentDomain.GetData("DataDirectory")}", "ImageFlowExpress66.db");
                _logger.Information("{message}", "Upgrading " + restoreFileName + " to " + dataFile66);
                // Versions are matched by exact double equality, so a stored 6.5 reaches
                // UpgradeV65, while 5 or 6.55 falls through to the Invalid file report.
                if (version == 6.6)
                {
                    // A 6.6 backup already has the current layout, so it goes to the 6.6 backup
                    // restorer rather than an upgrader; this call receives only the backup path.
                    return await new ImageFlowData66.Data.BackupRestore().Restore(restoreFileName);

                }
                else if (version == 6.5)
                {
                    UpgradeV65 upgradeV65 = new UpgradeV65();
                    return await upgradeV65.UpgradeV65File(restoreFileName, dataFile66);

                }
                else if (version == 6)
                {
                    UpgradeV60 upgradeV60 = new UpgradeV60();
                    return await upgradeV60.UpgradeV60File(restoreFileName, dataFile66);

                }
                else if (version == 4)
                {
                    UpgradeV4 upgrade = new UpgradeV4();
                    return await upgrade.UpgradeV4File(restoreFileName, dataFile66);
                }
                else
                {
                    return new List<UpgradeReport>()
                    {
                        new UpgradeReport("Invalid file", false)
                    };

                }
            }

        }

        /// <summary>
        /// Checks the 6.5, 6.0 and 4 files in that order and migrates only the first one present,
        /// so when several exist the newest is used. If none is present, it reports success with an
        /// empty message.
        /// </summary>
        private async Task<IList<UpgradeReport>> UpgradePreviousData(string dataFile66)
        {
            var platformPath = AppDomain.CurrentDomain.GetData("DataDirectory").ToString();
            var dataFile65 = Path.Combine(platformPath, "ImageFlowExpress65.db");
            var dataFile60 = Path.Combine(platformPath, "ImageFlowExpress6.db");
            var dataFile4 = Path.Combine(platformPath, "ImageFlowExpress4.db");

            if (File.Exists(dataFile65))
            {
                UpgradeV65 upgradeV65 = new UpgradeV65();
                return await upgradeV65.UpgradeV65File(dataFile65, dataFile66);

            }
            else if (File.Exists(dataFile60))
            {
                UpgradeV60 upgradeV60 = new UpgradeV60();
                return await upgradeV60.UpgradeV60File(dataFile60, dataFile66);

            }
            else if (File.Exists(dataFile4))
            {
                UpgradeV4 upgrade = new UpgradeV4();
                return await upgrade.UpgradeV4File(dataFile4, dataFile66);
            }
            return new List<UpgradeReport>()
                            {
                                new UpgradeReport(string.Empty, true)
                            };


        }

    }


    /// <summary>
    /// Declares no model beyond the four sets below, so it can open files of any supported version
    /// and query just the tables each check needs. A query against a table the file lacks throws,
    /// which GetVersion catches.
    /// </summary>
    public class ImageFlowVersionContext : DbContext
    {

        /// <summary>
        /// Set once by the constructor and read only when the context is configured.
        /// </summary>
        private string _dataFile;
        public ImageFlowVersionContext(string dataFile)
        {
            _dataFile = dataFile;
        }
        /// <summary>
        /// Each instance connects to the path given to the constructor, which is placed into the
        /// connection string unchanged.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder options)
            => options.UseSqlite($"Data Source=" + _dataFile);
        public virtual DbSet<ImageFlowData4.DBVersion> DBVersions { get; set; } // Version 4.0 version
        public virtual DbSet<DBVersion> DBVersion { get; set; } // Version 6.0 version
        public virtual DbSet<VersionInput> Inputs { get; set; }  // Version 4.0 input table
        public virtual DbSet<VersionOutput> Outputs { get; set; } // Version 4.0 output table

    }
    /// <summary>
    /// DBVersion table
    /// </summary>
    public class DBVersion
    {
        /// <summary>
        /// Database version id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Date upgraded
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// version
        /// </summary>
        public double Version { get; set; }

    }
    /// <summary>
    /// Maps the input columns so that Inputs can be queried for any existing row; Id is marked as
    /// the key and stored as UNIQUEIDENTIFIER.
    /// </summary>
    public class VersionInput
    {
        public VersionInput()
        {


        }
        /// <summary>
        /// Id used to identify input
        /// </summary>
        [Key]
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        /// <summary>
        /// Minilab model id
        /// </summary>
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid MinilabModelId { get; set; }
        /// <summary>
        /// Input name visible in UI
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Input enabled
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Input Folder
        /// </summary>
        public string Folder { get; set; } = null!;
        /// <summary>
        /// Print count
        /// </summary>
        public int PrintCount { get; set; }
        /// <summary>
        /// Archive Folder
        /// </summary>
        public string? ArchiveFolder { get; set; }
        /// <summary>
        /// Archive mode
        /// </summary>
        public byte ArchiveMode { get; set; }
        /// <summary>
        /// Options
        /// </summary>
        public int? Options { get; set; }
    }
    /// <summary>
    /// Counterpart of VersionInput for outputs. Id has no Key attribute and becomes the key through
    /// EF Core's Id naming convention.
    /// </summary>
    public class VersionOutput
    {
        public VersionOutput()
        { }
        /// <summary>
        /// Id used to identify output
        /// </summary>
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid Id { get; set; }
        /// <summary>
        /// Minilab model id
        /// </summary>
        [Column(TypeName = "UNIQUEIDENTIFIER")]
        public Guid MinilabModelId { get; set; }
        /// <summary>
        /// Output name visible in UI
        /// </summary>
        public string Name { get; set; } = null!;
        /// <summary>
        /// Pc name
        /// </summary>
        public string? PcName { get; set; }
        /// <summary>
        /// Output enabled
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Output Folder
        /// </summary>
        public string Folder { get; set; } = null!;

        /// <summary>
        /// Output Print Count override
        /// </summary>
        public int? PrintCount { get; set; }

        /// <summary>
        /// Options
        /// </summary>
        public int? Options { get; set; }
        /// <summary>
        /// Reverse Print
        /// </summary>
        public byte? ReversePrint { get; set; }
    }
}

using Microsoft.EntityFrameworkCore;
namespace ImageFlowData66.Data
{
    public partial class ImageFlowContext : DbContext
    {
        private const string DataFile = "ImageFlowExpress66.db";
        private readonly string _dataFile;
        /// <summary>
        /// With no file path given, the database file name is combined with the AppDomain
        /// "DataDirectory" value.
        /// </summary>
        public ImageFlowContext(string? dataFile= null)
        {
            if (string.IsNullOrWhiteSpace(dataFile))            
                _dataFile = Path.Combine($"{AppDomain.CurrentDomain.GetData("DataDirectory")}", DataFile);            
            else
                _dataFile = dataFile;

            // Schema and seed rows are created only when the file does not exist yet; an existing
            // file is opened as is.
            if (!File.Exists(_dataFile))            
                Database.EnsureCreated();                       
        }

        /// <summary>
        /// DataV66 caches the lookups with the names of their input and output, so a saved change to
        /// a lookup, an input or an output (a rename, a restore) empties that cache.
        /// </summary>
        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            var lookupsChanged = LookupsChanged();
            var rows = base.SaveChanges(acceptAllChangesOnSuccess);
            if (lookupsChanged) DataV66.CachedLookups = new();
            return rows;
        }

        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            var lookupsChanged = LookupsChanged();
            var rows = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            if (lookupsChanged) DataV66.CachedLookups = new();
            return rows;
        }

        private bool LookupsChanged() => ChangeTracker.Entries()
            .Any(p => p.Entity is Input or Output or ChannelLookup && p.State != EntityState.Unchanged);
    }
}

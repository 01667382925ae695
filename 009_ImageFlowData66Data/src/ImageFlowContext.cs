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
                _dataFile = Path.Combine($" {AppDomain.CurrentDomain.GetData("DataDirectory")}", DataFile);            
            else
                _dataFile = dataFile;

            // Schema and seed rows are created only when the file does not exist yet; an existing
            // file is opened as is.
            if (!File.Exists(_dataFile))            
                Database.EnsureCreated();                       
        }
    }
}

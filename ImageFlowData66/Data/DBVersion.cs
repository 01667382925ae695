/*
 * Database row with a long Id key, a date and a version.
 */
namespace ImageFlowData66.Data
{
    public class DBVersion
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public double Version { get; set; }
    }
}

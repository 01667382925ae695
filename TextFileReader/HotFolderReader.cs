/*
 * Turns the subfolders of a watched hot folder into print orders. GetOrder hands the subfolders to
 * FileStructManage, which returns print jobs using the configured HotfolderSort. Each job then
 * gets today's date and its image file name as backprint lines, and the jobs are grouped into one
 * order per Group. GetAllFolders and GetQtyFromFilename are static helpers that read channel names
 * from folder names and quantities from file names.
 */
using System.Text.RegularExpressions;
using IfCommonData;
using IfCommonData.PrintOrders;

namespace TextFileReader
{
    public class HotFolderReader
    {
        private readonly HotfolderSort _hotfolderSort;
        
        /// <summary>
        /// Comma and semicolon separate several names within one folder name; each access returns a
        /// new array.
        /// </summary>
        public static char[] Delim { get { return [',', ';']; } }

        public HotFolderReader(HotfolderSort hotfolderSort)
        {
            _hotfolderSort = hotfolderSort;
        }

        public List<PrintOrder> GetOrder(string watchedFolder)
        {
            // Every order from one call gets the same HHmmss suffix, so group key G at 14:25:30
            // becomes G142530.
            var timestamp = DateTime.Now.ToString("HHmmss");
            var printOrders = new List<PrintOrder>();
            var folders = Directory.EnumerateDirectories(watchedFolder);
            var fileStructManage = new FileStructManage();

            fileStructManage.GetFileStructs(folders);

            var printJobs = fileStructManage.ParseFileStructs(_hotfolderSort);
            SetBackPrint(printJobs);

            var orders = printJobs.GroupBy(p => p.Group);
            foreach (var order in orders)
            {
                var printOrder = new PrintOrder(order.Key + timestamp);
                printOrders.Add(printOrder);
                printOrder.PrintJobs = order.ToList();
            }

            return printOrders;
        }

        private void SetBackPrint(List<PrintJob> printJobs)
        {
            foreach (var printJob in printJobs)
            {
                // The first backprint line is the date in the current culture's short format; this
                // overwrites any backprint the jobs already carried.
                printJob.BackprintLine1 = DateTime.Today.ToShortDateString();
                printJob.BackprintLine2 = Path.GetFileName(printJob.ImageFilename);
            }
        }

        public static List<string> GetAllFolders(string watchedFolder)
        {
            List<string> dirNames;
            try
            {
                var folders = new DirectoryInfo(watchedFolder).GetDirectories("*.*");
                // Skips hidden folders and the Orders.Processed and JOBS.PRINTING folders,
                // compared ignoring case.
                dirNames = (from p in folders
                    where
                        p.Attributes.HasFlag(FileAttributes.Hidden) == false &&
                        String.Compare(p.Name, "Orders.Processed", StringComparison.OrdinalIgnoreCase) != 0
                        && String.Compare(p.Name, "JOBS.PRINTING", StringComparison.OrdinalIgnoreCase) != 0
                    select p.Name).ToList();
            }
            catch (Exception ex)
            {
                // Any enumeration failure, such as a missing watched folder, is wrapped with the
                // original as the inner exception.
                throw new Exception("Cannot get folders", ex);
            }

            var ret = new List<string>();
            foreach (var name in dirNames)
            {
                // Folders named "4x6;5x7" and "4x6" give 4x6 and 5x7 once each; empty parts, such
                // as from "a,,b", are kept.
                var split = name.Split(Delim);
                ret.AddRange(split.ToList());
            }

            return ret.Distinct().ToList();
        }

        /// <summary>
        /// Returns the number in the first parentheses, so photo(3).jpg gives 3. Null input gives
        /// 0, and names with both square brackets, no parentheses or a non-numeric value give null,
        /// which lets callers keep their default. A ")" before "(" makes Substring throw and gives
        /// 1.
        /// </summary>
        public static int? GetQtyFromFilename(string filename)
        {
            if (filename == null)
            {
                return 0;
            }

            if (filename.Contains("[") && filename.Contains("]"))
            {
                return null;
            }

            var start = filename.IndexOf("(");
            var end = filename.IndexOf(")");
            if (end == -1 || start == -1)
            {
                return null;
            }

            try
            {
                var qtyText = filename.Substring(start + 1, end - start - 1);
                if (int.TryParse(qtyText, out var qty))
                {
                    return qty;
                }
            }
            catch (Exception ex)
            {
                return 1;
            }

            return null;
        }
    }
}

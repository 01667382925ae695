/*
 * Pairs a file-system entry with the folder names it belongs to. It exposes those names joined as
 * a grouping string and parses a quantity written in parentheses in a folder name.
 */
using System.Text;
using IfCommonData;
using IfCommonData.PrintOrders;

namespace TextFileReader
{
    class FileStruct
    {
        public readonly FileSystemInfo FileSysInfo;
        public readonly IList<string> FolderNames;

        public FileStruct(FileSystemInfo fi, IList<string> folderNames)
        {
            FileSysInfo = fi;
            FolderNames = folderNames;
        }

        public (string fileName, int qty)? FolderWithQty(string folderName)
        {
            return GetFileQtyFromFilename(folderName);
        }

        /// <summary>
        /// Each name is followed by a space, so A and B give "A B " with a trailing space.
        /// </summary>
        public string Grouping
        {
            get
            {
                var grouping = new StringBuilder();
                foreach (var folder in FolderNames)
                {
                    grouping.Append($"{folder} ");
                }

                return grouping.ToString();
            }
        }

        /// <summary>
        /// Takes the number between the first "(" and first ")": "(3)x" gives ("x", 3) and
        /// "x(3).jpg" gives ("x", 3), dropping everything from the opening parenthesis on. Missing
        /// parentheses, a non-number, or ")" before "(" fall back to the whole name with quantity
        /// 1; null gives null.
        /// </summary>
        private static (string filename, int qty)? GetFileQtyFromFilename(string filename)
        {
            if (filename == null)
            {
                return null;
            }

            var start = filename.IndexOf("(");
            var end = filename.IndexOf(")");
            if (end == -1 || start == -1)
            {
                return (filename, 1);
            }

            try
            {
                var qtyText = filename.Substring(start + 1, end - start - 1);
                if (int.TryParse(qtyText, out var qty))
                {
                    var name = start == 0 ? filename.Substring(end + 1) : filename.Substring(0, start);
                    return (name, qty);
                }
            }
            catch (Exception ex)
            {
                return (filename, 1);
            }

            return (filename, 1);
        }
    }
}

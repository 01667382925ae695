using System.Text;
using IfCommonData;
using IfCommonData.PrintOrders;

namespace TextFileReader
{
    /// <summary>
    /// A file or folder together with the folder names on its path; those names make up its
    /// grouping key.
    /// </summary>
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

        public string Grouping
        {
            get
            {
                var grouping = new StringBuilder();
                foreach (var folder in FolderNames)
                {
                    // Each name is followed by a space, so the key keeps a trailing space.
                    grouping.Append($"{folder} ");
                }

                return grouping.ToString();
            }
        }

        /// <summary>
        /// Example: "(3)Prints" gives ("Prints", 3) and "Prints(3)" gives ("Prints", 3); with no
        /// parentheses or no number the count is 1.
        /// </summary>
        private static (string filename, int qty)? GetFileQtyFromFilename(string filename)
        {
            if (filename == null)
            {
                return null;
            }

            var s = filename.IndexOf("(");
            var e = filename.IndexOf(")");
            if (e == -1 || s == -1)
            {
                return (filename, 1);
            }

            try
            {
                var num = filename.Substring(s + 1, e - s - 1);
                if (int.TryParse(num, out var ret))
                {
                    var name = s == 0 ? filename.Substring(e + 1) : filename.Substring(0, s);
                    return (name, ret);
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

/*
 * Builds the path of the folder a DPOF order is written to inside the output folder; nothing here
 * creates that folder, it only returns its path. Normal orders take the next number from a static
 * counter, padded to seven digits. Extended orders are named from the order number and print size,
 * both reduced to letters and digits, with a count added while the name is taken. Both paths check
 * for a taken name with the same directory wildcard.
 */
using System.IO;

namespace DpofOutput.Dpof
{
    internal static class DpofHelpers
    {
        /// <summary>
        /// Shared by every call in the process and starts at 0. It only goes up, so a number found
        /// taken is skipped and never retried.
        /// </summary>
        private static int nextSeqNumber;

        internal static string GetOrderFolder(
            string outFolder,
            bool extendedOrder,
            string? printSize,
            string? orderNumber)
        {
            string path;
            // Non-extended orders get a sequential seven-digit number; extended orders are named
            // from the order number and print size.
            if (!extendedOrder)
            {
                path = GetNextSeqOrderFolder(outFolder);
            }
            else
            {
                var size = ValidNoritsuFilename(printSize);
                var order = ValidNoritsuFilename(orderNumber);
                path = FolderCustom(outFolder, order, size);
            }

            return path;
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, e.g. "10x15 cm" becomes "10x15cm". Null, empty or
        /// whitespace input is returned unchanged.
        /// </summary>
        private static string? ValidNoritsuFilename(string? inp)
        {
            if (string.IsNullOrWhiteSpace(inp))
            {
                return inp;
            }

            return System.Text.RegularExpressions.Regex.Replace(
                inp,
                "[^a-zA-Z0-9]",
                string.Empty);
        }

        /// <summary>
        /// Appends an increasing count to the order until no folder matches, e.g. order "A12" taken
        /// gives "A121", then "A122", with the print size as a "_size" suffix.
        /// </summary>
        private static string FolderCustom(
            string subfolder,
            string? order,
            string? size,
            int count = 0)
        {
            var ordn = count > 0 ? $"{order}{count}" : order;
            if (FoldernumberExists(new DirectoryInfo(subfolder), ordn!))
            {
                return FolderCustom(subfolder, order, size, count + 1);
            }

            if (string.IsNullOrWhiteSpace(size))
            {
                return Path.Combine(subfolder, "p" + ordn);
            }

            return Path.Combine(subfolder, $"p{ordn}_{size}");
        }

        private static bool FoldernumberExists(
            DirectoryInfo di,
            string subfolder)
        {
            // The pattern is one character, then the text, then anything. So number "0000012"
            // matches "p0000012", and order "A12" is also taken when only "pA121_x" exists.
            return di.GetDirectories($"?{subfolder}*").GetLength(0) > 0;
        }

        private static string GetNextSeqOrderFolder(string outFolder)
        {
            var di = new DirectoryInfo(outFolder);
            bool exists;
            string number;
            do
            {
                // The increment comes first, so the first number tried is 1, giving "0000001".
                number = GetOrderNumberString(++nextSeqNumber);
                exists = FoldernumberExists(di, number);
            }
            while (exists);

            return Path.Combine(outFolder, "p" + number);
        }

        private static string GetOrderNumberString(int ordno)
        {
            // Pads to at least seven digits; a longer number is kept whole.
            return ordno.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(7, '0');
        }
    }
}

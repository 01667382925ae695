/*
 * Builds a print order from a folder that holds a condition.txt settings file, either directly or
 * in any subfolder. GetOrder and GetFolders both parse that file through GetPrintOrder.
 * GetPrintOrder reads the sections with Helper.GetSettings, follows the imagelist section to one
 * section per image, and turns each image into a print job with copies, destination name,
 * backprint lines, fit mode and size channel. GetOrder also stores the first character of the
 * folder name in _orderHeader and counts the folder's top-level jpg files, while GetFolders
 * collects the distinct size channels.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TextFileReader
{
    public class C8Reader
    {
        /// <summary>
        /// First character of the order folder's name, set on each GetOrder call; a blank last path
        /// segment makes First() throw.
        /// </summary>
        private char _orderHeader;

        public IfCommonData.PrintOrders.PrintOrder? GetOrder(string folder, int? backprintSetting, out int fileCount)
        {
            _orderHeader = Path.GetFileName(folder).First();

            var printOrder = GetPrintOrder(folder, backprintSetting);
            if (printOrder != null)
            {
                // Counts only jpg files directly in the folder, not in subfolders, even when
                // condition.txt was found deeper.
                fileCount = Directory.GetFiles(folder, "*.jpg").Count();
                return printOrder;
            }
            fileCount = 0;
            return printOrder;
        }

        public List<string> GetFolders(string folder, int? backprintSetting)
        {
            List<string> folders = new List<string>();
            var printOrder = GetPrintOrder(folder, backprintSetting);
            if (printOrder == null)
            {
                return new List<string>();
            }

            foreach (var printJob in printOrder.PrintJobs)
            {
                folders.AddRange(printJob.Channels);
            }

            // Several jobs with the same SizeName yield it once; jobs without a SizeName add
            // nothing.
            return folders.Distinct().ToList();
        }

        private IfCommonData.PrintOrders.PrintOrder? GetPrintOrder(string folder, int? backprintSetting)
        {
            var commandFilename = Path.Combine(folder, "condition.txt");
            if (!File.Exists(commandFilename))
            {
                // Falls back to the first condition.txt found anywhere below the folder;
                // enumeration order decides which one when several exist.
                var f = Directory.GetFiles(folder, "condition.txt", SearchOption.AllDirectories)
                    .FirstOrDefault();
                if (string.IsNullOrWhiteSpace(f))
                {
                    return null;
                }

                commandFilename = f;
            }

            var settings = Helper.GetSettings(commandFilename);
            // The order is named after the folder's last path segment.
            var printOrder = new IfCommonData.PrintOrders.PrintOrder(Path.GetFileName(folder));
            // The imagelist header matches in any case; its values, not its keys, name the
            // per-image sections, in the order the dictionary yields them.
            var dict = settings.Where(p => p.Header.ToLower() == "imagelist").Select(p => p.Settings).FirstOrDefault();
            if (dict == null)
            {
                return null;
            }

            var seq = 0;
            var names = new List<string>();
            foreach (var image in dict)
            {
                var imageHeader = image.Value;
                // Per-image section lookup is case-sensitive; an image whose section is missing is
                // skipped without using up a sequence number.
                var imSetting = settings.Where(p => p.Header == imageHeader).FirstOrDefault();
                if (imSetting == null)
                {
                    continue;
                }

                var copies = 1;
                var qty = Helper.GetSetting(imSetting, "PrintCnt");
                if (qty != null)
                {
                    // int.Parse throws on a non-numeric PrintCnt, which ends the whole parse.
                    copies = int.Parse(qty);
                }

                // Sequence numbers start at 1; the image path joins the order folder with the
                // section header, not with the directory where condition.txt was found.
                var printJob = new IfCommonData.PrintOrders.PrintJob(++seq,
                    Path.Combine(folder, imSetting.Header), copies);
                printOrder.PrintJobs.Add(printJob);

                var originalImageFilename = Helper.GetSetting(imSetting, "Original");
                if (originalImageFilename != null)
                {
                    printJob.OriginalImageFilename = originalImageFilename;
                }

                // Only names derived from Original go into names, so a DestFilename taken from the
                // image file name is not checked against them; two jobs with Original a.jpg get
                // a.jpg and a_1.jpg.
                if (!string.IsNullOrWhiteSpace(printJob.OriginalImageFilename))
                {
                    printJob.DestFilename = GetUniqueFileName(printJob.OriginalImageFilename, names);
                    names.Add(printJob.DestFilename);
                }
                else
                {
                    printJob.DestFilename = Path.GetFileName(printJob.ImageFilename);
                }

                printJob.BackprintLine1 = Helper.GetSetting(imSetting, "BackPrintLine1");

                printJob.BackprintLine2 = Helper.GetSetting(imSetting, "BackPrintLine2");

                var resize = Helper.GetSetting(imSetting, "Resize");
                // Matching is case-sensitive; a missing or any other Resize value gives
                // PageFill.None.
                switch (resize)
                {
                    case "FILLIN":
                        printJob.FitFill = IfCommonData.PrintOrders.PageFill.Fill;
                        break;
                    case "FITIN":
                        printJob.FitFill = IfCommonData.PrintOrders.PageFill.Fit;
                        break;
                    default:
                        printJob.FitFill = IfCommonData.PrintOrders.PageFill.None;
                        break;
                }

                var sizename = Helper.GetSetting(imSetting, "SizeName");
                if (sizename != null)
                {
                    printJob.Channels.Add(sizename);
                }
            }

            return printOrder;
        }

        /// <summary>
        /// Sets the order number from the first job: the text before the order-header character, a
        /// space, then the part from that character on, or the folder name when that leading text
        /// is blank. Returns false only if parsing throws, for example when there are no jobs.
        /// </summary>
        private static bool GetCommentOrderBackPrint(IfCommonData.PrintOrders.PrintOrder printOrder, string folder,
            char orderHeader)
        {
            string order, line1;
            try
            {
                (order, line1) = ParseC8Line1(printOrder.PrintJobs.First().BackprintLine1,
                    printOrder.PrintJobs.First().OriginalImageFilename, orderHeader);
            }
            catch (Exception _)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(line1))
            {
                printOrder.OrderNumber = Path.GetFileName(folder);
            }
            else
            {
                printOrder.OrderNumber = line1 + " " + order;
            }

            return true;
        }

        /// <summary>
        /// Cuts the backprint line at the first case-insensitive occurrence of the image name and
        /// splits what precedes it at the last orderHeader character. For example "X S12 a.jpg"
        /// with image a.jpg and header 'S' gives ("S12 ", "X "); a missing line, image name or
        /// header character gives two empty strings.
        /// </summary>
        private static (string line1, string orderNo) ParseC8Line1(string? line1, string? imageName, char orderHeader)
        {
            if (string.IsNullOrWhiteSpace(line1))
            {
                return (string.Empty, string.Empty);
            }

            var pos = line1.IndexOf(imageName, StringComparison.OrdinalIgnoreCase);
            if (pos == -1)
            {
                return (string.Empty, string.Empty);
            }

            var line = line1.Substring(0, pos);

            var pos2 = line.LastIndexOf(orderHeader);
            if (pos2 != -1)
            {
                var line2 = line.Substring(0, pos2);
                return (line.Substring(pos2), line2);
            }

            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Appends _1, _2 and so on to the original base name until the result is absent from
        /// fileNames, comparing case-sensitively; with a.jpg and a_1.jpg taken, a.jpg becomes
        /// a_2.jpg.
        /// </summary>
        private string GetUniqueFileName(string fileName, List<string> fileNames, string? originalName = null,
            int counter = 0)
        {
            if (!fileNames.Any(p => p == fileName))
            {
                return fileName;
            }

            originalName ??= fileName; // if left null, set to fileName
            counter++;

            var name = Path.GetFileNameWithoutExtension(originalName) + "_" + counter + Path.GetExtension(originalName);
            return GetUniqueFileName(name, fileNames, originalName, counter);
        }
    }
}

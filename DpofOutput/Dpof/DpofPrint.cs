/*
 * Builds one print order on disk. CreateFolder makes the order folder and sets OrderFolderPath,
 * which every later step reads, so it must run first. CopyFiles runs each image through the image
 * processor into the image folder. WriteJob writes AUTPRINT.MRK and renames the order folder,
 * changing a leading 'p' to 'o'. VerifyQssReceivedAsync then polls the parent folder for the same
 * name with any first letter and maps that letter to a QssStatus. The static fileNumber counter is
 * shared by all instances.
 */
using DpofOutput.Converter;
using ImageInterfaces.ColorConvert;
using OMInterfaces;
using OMInterfaces.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DpofOutput.Dpof
{
    public enum Manufacturer
    {
        Noritsu,
        Epson
    }
    internal class DpofPrint
    {
        /// <summary>
        /// Caches the order folder's leaf name the first time OrderFolderSub is read.
        /// </summary>
        private string? _orderFolderSub;
        private readonly string _outFolder;
        private readonly bool? _clearFolder;
        private readonly bool _extendedOrder;
        private readonly IImageProcessor _imageProcessor;
        private readonly Manufacturer _mlType;
        /// <summary>
        /// Static, so numbering carries on across orders and instances within the process.
        /// </summary>
        private static int fileNumber = 1;

        private string OrderFolderSub
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_orderFolderSub))
                {
                    _orderFolderSub = Path.GetFileName(OrderFolderPath.OrderFolder);
                }

                return _orderFolderSub;
            }
        }
        /// <summary>
        /// Assigned by CreateFolder. CopyFiles, WriteJob and the file-name helpers all read their
        /// paths from it.
        /// </summary>
        internal DpofFolder OrderFolderPath
        {
            get;
            private set;
        }

        public DpofPrint(
            string outFolder,
            IImageProcessor imageProcessor,
            bool? clearFolder,
            bool extendedOrder,
            Manufacturer mlType)
        {
            _outFolder = outFolder;
            _clearFolder = clearFolder;
            _extendedOrder = extendedOrder;
            _imageProcessor = imageProcessor;
            _mlType = mlType;
        }

        internal async Task<(bool, string)> CreateFolder(DpofPrintOrder printOrder, string imageFolder)
        {
            if (!await FileHelper.DirectoryExistsAsync(_outFolder, 4))
            {
                return (false, ErrorMessages.GetMessage("Folder is missing", "N-10070"));
            }
            // A null setting counts as false, so nothing is cleared.
            if (_clearFolder != null && _clearFolder.Value)
            {
                ClearOutputFiles(_outFolder);
            }


            DpofFolderCreate folderCreate = new DpofFolderCreate(_outFolder, _extendedOrder);
            try
            {
                OrderFolderPath = await folderCreate.CreateFolderAsync(printOrder.OrderNumber, printOrder.Printsize, imageFolder);
            }
            catch (Exception ex)
            {
                // The exception text is appended to the coded message.
                return (false, ErrorMessages.GetMessage("Folder creation error", "N-10082") + " " + ex.Message);
            }

            return (true, "");
        }

        internal (bool success, string? msg) CopyFiles(DpofPrintOrder printOrder)
        {
            IList<DpofPrintJob> printJobs = printOrder.DpofPrintJobs;
            int count = printJobs.Count;
            bool success = true;
            StringBuilder sb = new StringBuilder();

            // Extended orders keep sanitised source names, and the others get six-digit numbers.
            // For example, with fileNumber at 1, three jobs get 0+1, 1+2 and 2+3, which gives
            // 000001, 000003 and 000005, and fileNumber ends at 4.
            for (int jobIndex = 0; jobIndex < count; jobIndex++)
            {
                string destFile;
                if (_extendedOrder)
                {
                    destFile = GetDestFileName(printJobs[jobIndex].ImageFileName);
                }
                else
                {
                    destFile = GetDestFileNameNumber(printJobs[jobIndex].ImageFileName, jobIndex + fileNumber++);
                }

                ImageInterfaces.ColorConvert.FileData fileData = _imageProcessor.ProcessImage(printJobs[jobIndex].ImageFileName, destFile, printJobs[jobIndex].AdjustValues);

                // An empty Filename from the processor marks a failure. The loop still continues,
                // so every failed file is collected.
                if (!string.IsNullOrEmpty(fileData.Filename))
                {
                    printJobs[jobIndex].DestFilename = fileData.Filename;
                }
                else
                {
                    // Failed source names are joined with spaces and become the returned message.
                    sb.Append($"{Path.GetFileName(printJobs[jobIndex].ImageFileName)} ");
                    success = false;
                }
            }

            if (success)
            {
                return (true, null);
            }

            return (false, sb.ToString());
        }

        internal async Task<(bool success, string? msg)> WriteJob(DpofPrintOrder printOrder, bool? autoCorrect)
        {
            if (!await FileHelper.DirectoryExistsAsync(_outFolder, 4))
            {
                return (false, ErrorMessages.GetMessage("Folder is missing", "N-10127"));
            }

            string imageFolder = OrderFolderPath.ImageRelativeFolder;

            Manufacturer ml = _mlType == Manufacturer.Epson ? Manufacturer.Epson : Manufacturer.Noritsu;

            List<DpofImage> images = new List<DpofImage>();
            foreach (DpofPrintJob printJob in printOrder.DpofPrintJobs)
            {
                DpofImage image = new DpofImage(printJob.DestFilename, printJob.Quantity, printJob.BackprintLine1,
                    printJob.BackprintLine2, printJob.ImageFileName);
                images.Add(image);
            }

            // When KioskOrderId is empty or null, the joining space is trailing and TrimEnd drops
            // it.
            string id = printOrder.OrderNumber + " " + printOrder.KioskOrderId;
            DpofHdr dpofHdr = new DpofHdr(ml, printOrder.Channel, printOrder.CustomerName, printOrder.Email, id.TrimEnd(), printOrder.Comment,
                imageFolder, printOrder.Printsize, images, autoCorrect, printOrder.DuplexQty);

            string lines = dpofHdr.Output();
            string? result = await WriteAutprintFile(lines);

            // WriteAutprintFile returns null on success and short error text otherwise.
            if (!string.IsNullOrWhiteSpace(result)) //error occured
            {
                return (false, ErrorMessages.GetMessage("Failed to write file", "N-10147") + " " + result);
            }
            Thread.Sleep(1000); //so quick server has a chance to grab the file

            string renamePrefix = _mlType == Manufacturer.Epson ? "o" : "o";

            if (_outFolder == null)
            {
                return (false, ErrorMessages.GetMessage("Folder is missing", "N-10167"));
            }
            string rename = NewFolder(_outFolder, OrderFolderSub, renamePrefix[0]);
            (bool success, string? msg) renameStatus = RenameFolder(OrderFolderPath.OrderFolder, rename, 6);
            if (!renameStatus.success)
            {
                return (false, renameStatus.msg);
            }
            // Updated so PrintJobAsync reads the renamed folder for verification.
            OrderFolderPath.OrderFolder = rename;
            return (true, "Printed to " + OrderFolderPath.OrderFolder);
        }

        internal async Task<(QssStatus result, string? folder)> VerifyQssReceivedAsync(string parent, string folderName, long wait, CancellationToken token)
        {
            // Deadline for the poll, taken from the wait in milliseconds.
            DateTime time = DateTime.Now.AddMilliseconds(wait);

            // "?" matches any single leading character. For example, "o123" becomes "?123", which
            // matches "e123", "q123" or "o123".
            string? folderFilter = "?" + folderName[1..];
            string? first = null;
            string? result;
            DirectoryInfo? info;
            do
            {
                // The delay sits outside the try, so cancellation propagates out of this method
                // rather than returning Invalid.
                await Task.Delay(1000, token);

                try
                {
                    result = Directory.GetDirectories(parent, folderFilter).FirstOrDefault();
                    // In a do-while loop, continue jumps to the deadline check, so polling goes on
                    // until time runs out.
                    if (result == null)
                        continue;
                    info = new DirectoryInfo(result);
                    first = info.Name[..1];
                    // Stops as soon as the letter is no longer 'o'. Otherwise the last seen letter
                    // is kept when the deadline passes.
                    if (first != "o")
                        break;
                }
                catch (Exception)
                {
                    return (QssStatus.Invalid, null);
                }
            } while (DateTime.Now < time);

            // If no folder was ever found, first is null and the result falls to Invalid.
            switch (first)
            {
                case "e":
                    return (QssStatus.Ok, result);
                case "q":
                    return (QssStatus.Invalid, null);
                case "o":
                    return (QssStatus.NoResponse, null);
                default:
                    return (QssStatus.Invalid, null);
            }
        }


        private (string brand, string printer) GetMlName(Manufacturer mlType)
        {
            // Noritsu maps to its maker name and any other value to Epson's. The second element is
            // always empty.
            return mlType == Manufacturer.Noritsu ? ("NORITSU KOKI", "") : ("SEIKO EPSON", "");
        }

        private void ClearOutputFiles(string outputPath)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(outputPath);

                // Only top-level folders starting with "e" and created more than 15 minutes ago
                // are removed. ToList fixes the set before any deletion starts.
                IEnumerable<DirectoryInfo> directoryInfoEnumerable = di.EnumerateDirectories("e*", SearchOption.TopDirectoryOnly)
                    .Where(p => p.CreationTime < DateTime.Now.AddMinutes(-15d)).ToList();

                foreach (DirectoryInfo folder in directoryInfoEnumerable)
                {
                    // The first failed delete ends the loop, so the remaining folders stay.
                    Directory.Delete(folder.FullName, true);
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        private string NewFolder(string parentFolder, string orderFolder, char o)
        {
            // Only a leading 'p' is changed, so "p123" becomes "o123". If that exists, an
            // underscore is appended and the check repeats: "p123_" becomes "o123_".
            string f1 = orderFolder[..1].Replace('p', o) + orderFolder[1..];
            string newFolder = Path.Combine(parentFolder, f1);
            if (Directory.Exists(newFolder))
            {
                orderFolder += "_";
                return NewFolder(parentFolder, orderFolder, o);
            }
            return newFolder;
        }

        private (bool success, string msg) RenameFolder(string oldfullname, string newname, int count = 6)
        {
            // The count reaching zero ends the retries.
            if (count < 1)
            {
                return (false, ErrorMessages.GetMessage("Failed to rename folder", "N-10232"));
            }

            try
            {
                Directory.Move(oldfullname, newname);
                return (true, string.Empty);
            }
            catch (PathTooLongException)
            {
                return (false, ErrorMessages.GetMessage("Path is too long", "N-10245"));
            }
            catch (IOException)
            {
                // Each IOException waits 500 ms and retries with one fewer attempt. Six failures
                // cost about three seconds before giving up.
                Thread.Sleep(500);
                return RenameFolder(oldfullname, newname, count = count - 1); //recurse
            }
            catch (Exception)
            {
                return (false, ErrorMessages.GetMessage("Failed to rename folder", "N-10257"));
            }
        }
        private string GetDestFileNameNumber(string sourceFile, int destFileNumber)
        {
            FileInfo fileInfo = new FileInfo(sourceFile);
            // For example, number 42 and ".jpg" give "000042.jpg". The extension keeps its dot.
            string newFilename = string.Concat($"{destFileNumber:000000}", fileInfo.Extension);
            return Path.Combine(OrderFolderPath.ImageFolder, newFilename);
        }

        private string GetDestFileName(string sourceFile)
        {
            string sourceFileName = Path.GetFileNameWithoutExtension(sourceFile);
            sourceFileName = RegexConverter.AsciiString(sourceFileName);
            string extension = Path.GetExtension(sourceFile);
            if (string.IsNullOrEmpty(sourceFileName))
            {
                sourceFileName = "file";
            }

            string newFileName = sourceFileName + extension;

            // A name that clashes gets a counter added, as the existing comment below shows.
            string destFile = Path.Combine(OrderFolderPath.ImageFolder, newFileName);
            int i = 0;
            // A clash appends the counter to the name before the extension, for example "a.jpg"
            // becomes "a1.jpg", then "a2.jpg".
            while (File.Exists(destFile))
            {
                i++;
                destFile = Path.Combine(OrderFolderPath.ImageFolder, sourceFileName + i + extension);
            }

            return destFile;
        }

        private async Task<string?> WriteAutprintFile(string lines)
        {
            // The misc folder is created if it is missing. A creation error's message is returned
            // as the failure text.
            bool folderExists = await FileHelper.DirectoryExistsAsync(OrderFolderPath.MiscFolder, 4);
            if (!folderExists)
            {
                try
                {
                    FileHelper.DirectoryCreate(OrderFolderPath.MiscFolder, 3);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
            try
            {
                // Written as UTF-8 without a byte order mark, replacing any existing file.
                File.WriteAllText(Path.Combine(OrderFolderPath.MiscFolder, "AUTPRINT.MRK"), lines, new UTF8Encoding(false));
            }
            catch (IOException)
            {
                return "IO error";
            }
            catch (UnauthorizedAccessException)
            {
                return "Unauthorized";
            }
            catch (SecurityException)
            {
                return "Unauthorized";
            }
            catch (Exception)
            {
                return "Error";
            }

            // Null signals success to WriteJob.
            return null;
        }

        private string ShortFileName(string filename)
        {
            // Longer names are cut to 37 characters plus "...", so a 50-character name becomes 40
            // characters.
            if (filename.Length > 37)
            {
                return filename.Substring(0, 37) + "...";
            }

            return filename;
        }

        /// <summary>
        /// VerifyQssReceivedAsync returns these, and PrintJobAsync maps them to the order status.
        /// </summary>
        public enum QssStatus
        {
            Ok,
            NoResponse,
            Error,
            Invalid
        }                
    }
}

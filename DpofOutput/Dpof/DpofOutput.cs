/*
 * Runs one print order through a fixed sequence of steps: create the order folder, copy and
 * convert the images, write the order text file, and then, if enabled, wait for the folder to be
 * picked up. Each step raises PrintStatusEvent with a progress message. The first failure raises
 * an Error event and returns Error, so later steps never run. A new DpofPrint is made for each
 * call. It holds the folder paths that CreateFolder sets and the later steps read.
 */
using DpofOutput.Dpof;
using ImageInterfaces.ColorConvert;
using OMInterfaces;
using OMInterfaces.Interfaces;

namespace DpofOutput.Dpof
{
    public sealed class DpofOutput
    {
        private readonly IImageProcessor _imageProcessor;
        private readonly bool _extendedOrder;
        private readonly string _outFolder;
        private readonly bool? _clearFolder;
        private readonly bool _verifyPrinted;
        private readonly bool _triggerTxt;
        private readonly bool? _autoCorrect;
        private readonly Manufacturer _mlType;

        /// <summary>
        /// Replaced on every PrintJobAsync call and used only by the verification poll.
        /// </summary>
        private CancellationToken _token;
        public event EventHandler<PrintingSuccess>? PrintStatusEvent;

        public DpofOutput(
            string outfolder,
            IImageProcessor imageProcessor,
            bool extendedOrder,
            bool? clearFolder,
            bool verifyPrinted,
            bool triggerTxt,
            bool? autoCorrect,
            bool isNoritsu)
        {
            _outFolder = outfolder;
            _extendedOrder = extendedOrder;
            _clearFolder = clearFolder;
            _verifyPrinted = verifyPrinted;
            _triggerTxt = triggerTxt;
            _imageProcessor = imageProcessor;
            _autoCorrect = autoCorrect;
            // A false isNoritsu selects Epson. The manufacturer decides the image subfolder name
            // and the folder handling inside DpofPrint.
            _mlType = isNoritsu ? Manufacturer.Noritsu : Manufacturer.Epson;
        }


        public async Task<SuccessStatus> PrintJobAsync(DpofPrintOrder dpofPrintOrder, CancellationToken token)
        {
            _token = token;
            // Polls for up to 45000 ms when verification is on. A zero wait skips the verification
            // branch below.
            int wait = _verifyPrinted ? 45000 : 0;

            DpofPrint dpofPrint;

            dpofPrint = new DpofPrint(_outFolder, _imageProcessor, _clearFolder, _extendedOrder, _mlType);

            Event(SuccessStatus.Creating, "Creating folders...", dpofPrintOrder.Id);

            // Noritsu orders get no image subfolder name, while Epson orders use "IMAGE".
            string imageFolder = _mlType == Manufacturer.Noritsu ? "" : "IMAGE";

            (bool success, string msg) = await dpofPrint.CreateFolder(dpofPrintOrder, imageFolder);
            if (!success)
            {
                Event(SuccessStatus.Error, msg, dpofPrintOrder.Id);
                return SuccessStatus.Error;
            }

            Event(SuccessStatus.Creating, "Copying files...", dpofPrintOrder.Id);
            try
            {
                (bool copySuccess, string? copyMsg) = await Task.Run(() => dpofPrint.CopyFiles(dpofPrintOrder));
                if (!copySuccess)
                {
                    Event(SuccessStatus.Error, "Copy files error", dpofPrintOrder.Id);
                    return SuccessStatus.Error;
                }
            }
            catch (ImageInterfaces.ColorConvert.ColorConvertException ccEx)
            {
                // The conversion exception's own message is reported. This catch must stay before
                // the general one.
                Event(SuccessStatus.Error, ccEx.Message, dpofPrintOrder.Id, ccEx);
                return SuccessStatus.Error;
            }
            catch (Exception ex)
            {
                Event(SuccessStatus.Error, "Copy files", dpofPrintOrder.Id, ex);
                return SuccessStatus.Error;
            }


            try
            {
                if (dpofPrintOrder.IndexEnum != OrderIndexEnum.None)
                {
                    Event(SuccessStatus.Creating, "Index print...", dpofPrintOrder.Id);
                }
            }
            catch (Exception ex)
            {
                Event(SuccessStatus.Error, "Index print error", dpofPrintOrder.Id, ex);
                return SuccessStatus.Error;
            }

            Event(SuccessStatus.Creating, "Writing text...", dpofPrintOrder.Id);

            (bool success, string? msg) writeJob = await Task.Run(async () => await dpofPrint.WriteJob(dpofPrintOrder, _autoCorrect), token);

            if (!writeJob.success)
            {
                Event(SuccessStatus.Error, writeJob.msg ?? "", dpofPrintOrder.Id);
                return SuccessStatus.Error;
            }


            // Stays Printed only when the trigger-file mode is on. The other branches overwrite
            // it.
            SuccessStatus status = SuccessStatus.Printed;

            if (_triggerTxt)
            {
                Event(SuccessStatus.Creating, "Verifying QuickServer process...", dpofPrintOrder.Id);
            }
            else if (wait > 0)
            {
                Event(SuccessStatus.Creating, "Verifying...", dpofPrintOrder.Id);
                // By now WriteJob has renamed the folder, so this is the renamed leaf name, for
                // example "o123". The poll matches any first letter followed by "123".
                string orderFolder = Path.GetFileName(dpofPrint.OrderFolderPath.OrderFolder);
                (DpofPrint.QssStatus cfmRes, string? cfmMsg) = await dpofPrint.VerifyQssReceivedAsync(_outFolder, orderFolder, wait, _token);
                switch (cfmRes)
                {
                    case DpofPrint.QssStatus.Ok:
                        status = SuccessStatus.Confirmed;
                        // On Ok, cfmMsg holds the full path of the folder that was found, and that
                        // folder is removed here.
                        DeleteFolder(cfmMsg);
                        break;
                    case DpofPrint.QssStatus.NoResponse:
                        status = SuccessStatus.Unverified;
                        break;
                    case DpofPrint.QssStatus.Invalid:
                        status = SuccessStatus.Error;
                        // writeJob.msg is reused as the final event text. On the other paths it
                        // still holds WriteJob's "Printed to ..." message.
                        writeJob.msg = "Invalid response";
                        break;
                    default:
                        status = SuccessStatus.Error;
                        writeJob.msg = "Error";
                        break;
                }
            }
            else
            {
                status = SuccessStatus.Confirmed;
            }
            Event(status, writeJob.msg ?? "", dpofPrintOrder.Id);

            return status;
        }

        private void Event(SuccessStatus successStatus, string msg, Guid id, Exception? ex = null)
        {
            PrintingSuccess printingSuccess = new PrintingSuccess { Message = msg, Status = successStatus, ExceptionError = ex };
            PrintStatusEvent?.Invoke(this, printingSuccess);
        }

        private void DeleteFolder(string? dir)
        {
            if (dir == null)
                return;
            if (!Directory.Exists(dir))
                return;
            try
            {
                // A folder with zero or one subfolder is removed recursively. Two or more are left
                // in place.
                if (Directory.EnumerateDirectories(dir).Count() > 1)//do not delete if other folders exist, must be unknown
                {
                    return;
                }
                // Deletion errors are swallowed, so a failed cleanup never changes the status that
                // has already been reported.
                Directory.Delete(dir, true);
            }
            catch (Exception)
            {
                //ignore
            }
        }
    }
}

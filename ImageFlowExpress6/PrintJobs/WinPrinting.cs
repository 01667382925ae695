/*
 * Prints one order on a Windows printer. It parses the order's Channel as a GUID, loads that
 * channel's WinPrint settings, chooses the image size, converts the jobs, and runs the print on a
 * pool thread. While printing, each progress event from WinPrint is relayed as WinPrintingEvent
 * with status Processing. The result pairs Printed or Failed with a count tallied in the progress
 * handler.
 */
using IfCommonData.Enums;
using IfCommonData.PrintOrders;
using ImageFlowData66.Data;
using ImageHelper;
using WinPrinterOutput;
using IfCommonData;
using ImageInterfaces.ColorConvert;
using OMPrintInterfaces.Order;
using RpcService;

namespace ImageFlowExpress6.PrintJobs
{
    internal sealed class WinPrinting
    {
        public event EventHandler<WinPrintProgress>? WinPrintingEvent;
        public async Task<(PrintingStatus Status, int Prints)> PrintWinPrintAsync(ImageInterfaces.IccProfiles.ProfileSettings profileSettings, PrintOrder printOrder, PrintingJob printingJob)
        {
            var printCount = 0;

            IWinPrintImageProcess processImage = new WinPrintImageProcess(profileSettings, false, false);
            var winprint = new WinPrint(printingJob.JobPrintingId, processImage);
            winprint.Progress += Winprint_Progress;

            IImageflowData dbData = new DataV66();
            // Guid.Parse throws FormatException unless Channel holds a GUID string, so this path
            // needs orders whose channel is an id.
            var channelId = Guid.Parse(printOrder.Channel);
            var winPrintSettings = await dbData.GetWinPrintSettings(channelId);

            if (winPrintSettings == null)
                 throw new Exception("Invalid winprinter setting");

            if (winPrintSettings.selectedPrinter == null)
                throw new Exception("Invalid printer setting");

            double wid = 0;
            double ht = 0;
            // An explicit image size in inches wins over the page size. For example, imageWidthIn
            // null and widthIn 6 give wid 6.
            if (winPrintSettings.imageWidthIn.HasValue)
            {
                wid = (double)winPrintSettings.imageWidthIn;
            }
            else
            {
                wid = winPrintSettings.widthIn;
            }

            if (winPrintSettings.imageHeightIn.HasValue)
            {
                ht = (double)winPrintSettings.imageHeightIn;
            }
            else
            {
                ht = winPrintSettings.heightIn;
            }

            // Print runs on a pool thread, so Progress, and with it WinPrintingEvent, is raised
            // from inside that call. Subscribers should not assume they are on the UI thread.
            var success = await Task.Run(() =>
            {
                var winPrintJobs = GetWinPrintJobs(printOrder.PrintJobs);
                return winprint.Print(
                    winPrintSettings.pageName, 
                    winPrintSettings.selectedPrinter, 
                    winPrintSettings.devModeItem, 
                    winPrintSettings.schema,
                    wid, 
                    ht, 
                    winPrintJobs, 
                    true,
                    false,
                    false);
            });

            // Detaching the handler after printing stops this call's local function from counting
            // or relaying further events.
            winprint.Progress -= Winprint_Progress;

            return success.Printed ? (PrintingStatus.Printed, printCount) : (PrintingStatus.Failed, printCount);

            // Captures printCount and printingJob from the enclosing call. The count rises for
            // each event whose Printed flag is false.
            void Winprint_Progress(object? sender, PrintingEventArgs e)
            {
                if (!e.Printed)
                {
                    printCount++;
                }

                OnWinPrintingEvent(new WinPrintProgress(printingJob, JobStatus.Processing, e.Message));
            }
        }
        /// <summary>
        /// Maps the jobs one-to-one in order, copying filename, quantity, invert flag and adjust
        /// values into each WinPrintJob.
        /// </summary>
        IList<WinPrintJob> GetWinPrintJobs(IList<PrintJob> printJobs)
        {
            IList<WinPrintJob> result = new List<WinPrintJob>();
            foreach (var printJob in printJobs)
            {
                result.Add(GetWinPrintJob(printJob));

            }
            return result;

            WinPrintJob GetWinPrintJob(PrintJob printJob)
            {
                return new WinPrintJob(printJob.ImageFilename, printJob.Quantity, printJob.Invert,
                    printJob.AdjustValues);
            }

        }
        private void OnWinPrintingEvent(WinPrintProgress e)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op.
            WinPrintingEvent?.Invoke(this, e);
        }
    }
}

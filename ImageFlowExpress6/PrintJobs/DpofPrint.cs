/*
 * Sends a print order to a minilab as a DPOF job written into the minilab's folder, and retries on
 * failure after asking the operator. Print2Dpof builds a progress label and hands off to
 * PrintToDpof, which loops: PrintDpofOrder converts and writes the order, then PrintSuccess
 * decides whether to stop, save the print count, or show an OK/Cancel dialog whose OK answer
 * repeats the attempt. The job's cancellation token is shared by all steps: it is checked before
 * each attempt, passed to the DPOF writer, and cancelled when the operator picks Cancel. Progress
 * reaches the caller only through the notify delegate.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DpofOutput;
using DpofOutput.Dpof;
using IfCommonData.Enums;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using ImageFlowData66.Data;
using ImageHelper;
using ImageInterfaces.ColorConvert;
using OMInterfaces;
using static ImageFlowExpress6.PrintJobs.Printing;
using RpcService;
using PrintingStatus = RpcService.PrintingStatus;

namespace ImageFlowExpress6.PrintJobs
{
    internal static class DpofPrint
    {
        #region DPOF
        
        /// <summary>
        /// Builds the label sent with each notification. For example, counter 3, count 10 and
        /// channel "P2" give "3/10 preset=P2" on a type "S" minilab and "3/10 channel=P2"
        /// otherwise. The Epson flag is always false from here.
        /// </summary>
        public static async Task<(PrintingStatus printingStatus, int printCounter)> Print2Dpof(int counter, int count, PrintOrder printOrder, MinilabOutput minilabOutput, NotifyDelegate notify)
        {
            string status;
            if (minilabOutput.MinilabType == "S")
            {
                status = $"{counter}/{count} preset={printOrder.Channel}";
            }
            else
            {
                status = $"{counter}/{count} channel={printOrder.Channel}";
            }

            return await PrintToDpof(printOrder, minilabOutput, status, false, notify);
        }

        private static async Task<(PrintingStatus printingStatus, int printCounter)> PrintToDpof(PrintOrder printOrder, MinilabOutput minilab, string status, bool isEpson,NotifyDelegate notify)
        {
            int printCounter = 0;
            bool extendedOutput = false;

            if (!isEpson)
            {
                // The extended-output setting is read once per call, before the loop, so retries
                // reuse it. Epson calls skip the lookup and keep false.
                extendedOutput = await new ImageFlowData66.Data.DataV66().GetDpofExtendedAsync(minilab.MinilabId);
            }
            PrintingJob printingJob = printOrder.printingJob;
            var token = printingJob.TokenSource;
            bool working;
            PrintingStatus printOrderStatus;

            do
            {
                // Checked at the start of every pass, so a retry stops once the token has been
                // cancelled. It returns the count from the previous pass, which is zero after any
                // failed pass.
                if (token.IsCancellationRequested)
                {
                    return (PrintingStatus.Cancelled, printCounter);
                }

                // Total quantity over all print jobs of the order. PrintSuccess stores this total
                // as the minilab's print count when the order succeeds or runs unverified.
                var jobPrintCount = printOrder.PrintJobs.Sum(p => p.Quantity);

                notify(printingJob, JobStatus.Printing, status, null);
                // The folder check sits inside the loop, so an empty folder throws on the first
                // pass before anything is written.
                if (string.IsNullOrEmpty(minilab.Folder))
                {
                    throw new NullReferenceException("Missing folder");
                }

                (printOrderStatus, var message) = await PrintDpofOrder(printOrder, minilab.Folder, status, extendedOutput,isEpson,notify);
                (working, printOrderStatus, printCounter) = await PrintSuccess(minilab, printOrderStatus, message, printingJob, jobPrintCount,notify);
            } while (!working);

            return (printOrderStatus, printCounter);
        }

        /// <summary>
        /// Returns a status plus a message for the retry dialog. Conversion errors come back as
        /// Error with the exception text, while exceptions from the writer itself are logged and
        /// rethrown to the caller.
        /// </summary>
        private static async Task<(PrintingStatus printingStatus, string message)> PrintDpofOrder(PrintOrder printOrder, string minilabFolder, string status, bool extendedOutput, bool isEpson, NotifyDelegate notify)
        {
            var printingJob = printOrder.printingJob;
            if (string.IsNullOrWhiteSpace(printOrder.Channel))
            {
                notify(printingJob, JobStatus.PrintCommandFailed, "No channel", null);
                return (PrintingStatus.Error, "No channel");
            }

            if (printingJob.TokenSource.Token.IsCancellationRequested)
            {
                notify(printingJob, JobStatus.PrintCancelled, "Cancel", null);
                return (PrintingStatus.Cancelled, "Cancel");
            }
            DpofPrintOrder dpofPrintOrder;

            try
            {
                dpofPrintOrder = DpofConvert.GetDpofPrintOrder(printOrder);
            }
            catch (Exception e)
            {
                return (PrintingStatus.Error, e.Message);
            }

            IImageProcessor imageProcessor = new ImageProcessor();
            DpofOutput.Dpof.DpofOutput dpofOutput = new DpofOutput.Dpof.DpofOutput(minilabFolder, imageProcessor, extendedOutput, true, true, false, false, !isEpson);

            // The handler is the local PrintStatus below, which forwards writer progress to
            // notify. It is removed in finally, so the writer keeps no handler for this job after
            // the call returns or throws.
            dpofOutput.PrintStatusEvent += PrintStatus;


            try
            {
                var result = await dpofOutput.PrintJobAsync(dpofPrintOrder, printingJob.TokenSource.Token);

                // Confirmed and Printed both count as success. Any result other than these and
                // Unverified, including Cancelled, becomes Error and so leads to the retry dialog.
                if (result == SuccessStatus.Confirmed || result == SuccessStatus.Printed)
                {
                    return (PrintingStatus.Done, "OK");
                }

                if (result == SuccessStatus.Unverified)
                {
                    // Unverified is treated as a non-failure and reported as no response rather than
                    // retried.
                    return (PrintingStatus.ChannelIsRunning, "OK");
                }

                return (PrintingStatus.Error, "Error");
            }
            catch (Exception e)
            {
                Console.WriteLine(e); 

                throw;
            }
            finally
            {
                dpofOutput.PrintStatusEvent -= PrintStatus;
            }

            void PrintStatus(object? sender, PrintingSuccess e)
            {
                // Maps output events to job statuses; the progress events stay before Completed, so
                // the target is busy until the print loop ends the job.
                var jobStatus = e.Status switch
                {
                    SuccessStatus.Creating or SuccessStatus.Confirmed or SuccessStatus.Printed => JobStatus.Printing,
                    SuccessStatus.Cancelled => JobStatus.PrintCommandCancelled,
                    SuccessStatus.Error => JobStatus.PrintFailed,
                    SuccessStatus.Unverified => JobStatus.NoResponse,
                    _ => JobStatus.Error,
                };

                // Passes the event's message and exception through unchanged, with only the status
                // translated.
                notify(printingJob, jobStatus, e.Message, e.ExceptionError);
            }
        }

        #endregion DPOF

        #region Paper
        /// <summary>
        /// The first tuple element tells PrintToDpof whether to stop looping. Done and
        /// ChannelIsRunning save the count and stop, Cancelled stops with a count of zero, and
        /// every other status falls through to the operator dialog.
        /// </summary>
        private static async Task<(bool done, PrintingStatus printingStatus, int printCounter)> PrintSuccess(MinilabOutput minilab, PrintingStatus printOrderStatus, string message, PrintingJob printingJob, int printCounter, NotifyDelegate notify)
        {
            string statusString = "";

            switch (printOrderStatus)
            {
                // ChannelIsRunning comes from an Unverified result. The count is saved as if
                // printed, and the job is marked NoResponse instead of being retried.
                case PrintingStatus.ChannelIsRunning:
                    await UpdatePrintCountAsync(minilab, printCounter);
                    notify(printingJob, JobStatus.NoResponse, "No response", null);
                    return (true, printOrderStatus, printCounter);

                case PrintingStatus.Done:
                    await UpdatePrintCountAsync(minilab, printCounter);
                    return (true, printOrderStatus, printCounter);

                case PrintingStatus.Cancelled:
                    printCounter = 0;
                    notify(printingJob, JobStatus.PrintCommandCancelled, "Cancelled", null);
                    return (true, printOrderStatus, printCounter);

                case PrintingStatus.NoResponse:
                case PrintingStatus.Error:
                    printCounter = 0;
                    statusString = GetMessage(printOrderStatus);
                    break;
            }

            // Failed attempts report zero prints. OK is the default button and returns false, so
            // PrintToDpof writes the order again; any result other than OK or Cancel also retries.
            printCounter = 0;
            switch (System.Windows.MessageBox.Show($"{printingJob.OrderId}  {Environment.NewLine}{statusString}{Environment.NewLine}{message} {Environment.NewLine}Click OK to try again, Cancel to cancel job ", printingJob.OrderId, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.OK))
            {
                case System.Windows.MessageBoxResult.OK:
                    return (false, printOrderStatus, printCounter);

                case System.Windows.MessageBoxResult.Cancel:
                    notify(printingJob, JobStatus.PrintCommandCancelled, "Cancelled", null);
                    printOrderStatus = PrintingStatus.Cancelled;
                    // Cancelling the job's token as well as returning Cancelled means later checks
                    // of this token, such as the one at the top of the print loop, see the job as
                    // cancelled.
                    printingJob.TokenSource.Cancel();
                    return (true, printOrderStatus, printCounter);
                default:
                    return (false, printOrderStatus, printCounter);
            }
        }

        /// <summary>
        /// Sets the count on the in-memory minilab before saving, so it stays set even when the
        /// database save fails. A save failure only shows a message and is not rethrown, so the
        /// order still counts as done.
        /// </summary>
        private static async Task UpdatePrintCountAsync(MinilabOutput minilab, int printCount)
        {
            minilab.Prints = printCount;
            var data = new DataV66();

            try
            {
                await data.UpdatePrintCountAsync(minilab.Name, printCount);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show("Data error on save print count. Press OK to continue." + exception.Message, "Error");
            }
        }

        #endregion Paper

        #region Output Status conversion

        /// <summary>
        /// Text for the retry dialog. For example, Error gives "Copy file error or network error",
        /// and statuses without their own text give "Error".
        /// </summary>
        private static string GetMessage(PrintingStatus printerResponse)
        {
            return printerResponse switch
            {
                PrintingStatus.Error => "Copy file error or network error",
                PrintingStatus.NoResponse => "No response",
                _ => "Error"
            };
        }

    }
        #endregion Output Status conversion
}

/*
 * Runs one print job from release to finish on a chosen minilab output. PrintNextJobAsync waits
 * until the job is released and the shared pause flag is clear, then calls PrintJob. PrintJob
 * checks the working folder and quantities, splits the order, resolves image paths, drops skipped
 * images and waits on printer state, queue size and pause. It then sends each part to a back end
 * chosen by the output's minilab type letter. Status changes go through the Notify overloads,
 * which set the job's status and raise jobOrderEvent. FinishJob and CleanUp rename files and log
 * by the final PrintingStatus, and the static pause flag and per-minilab delay table are shared by
 * every instance.
 */
using IfCommonData.Enums;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using ImageInterfaces;
using RpcService;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ImageFlowExpress6.PrintJobs
{
    public class Printing
    {
        public static bool IsRunning { get; set; } = true;
        public static bool IsProcessing { get; set; }
        public delegate void JobOrderEvent(object sender, JobEventOrdersArgs jobEventArgs);
        /// <summary>
        /// Static, so one flag holds every instance. While true, PrintNextJobAsync keeps a job from
        /// starting, and CheckPauseAsync holds each split part with a Pause status.
        /// </summary>
        public static bool IsPaused = false;
        const int maxWaitingJobs = 3;

        /// <summary>
        /// Keyed by minilab id, this holds the earliest time the next split part may start on that
        /// minilab. SetDelay writes it after each S-type part when OrderPause is positive, and
        /// CheckDelay reads it. Entries are never removed, so a time already past lets CheckDelay
        /// return at once.
        /// </summary>
        static readonly Dictionary<Guid, DateTime> DelaySetters = new();
        /// <summary>
        /// Raised by every Notify overload and by NotifyAndRename with the job and message. It is
        /// null when nothing has subscribed, hence the ?.Invoke calls.
        /// </summary>
        public event JobOrderEvent? jobOrderEvent;

        public Printing()
        {

        }

        /// <summary>
        /// A cancelled job returns before printing, with CancelQueue set by IsCancel. Errors inside
        /// PrintJob are caught here, so the returned task does not fault for them.
        /// </summary>
        public async Task PrintNextJobAsync(PrintingJob nextPrintingJob, MinilabOutput minilab)
        {
            // Polls once a second until the job is both unpaused and released. It posts
            // WaitingForRelease on every pass, even when only the pause flag is holding it.
            while (IsPaused || !nextPrintingJob.Release)
            {

                if (IsCancel(nextPrintingJob, nextPrintingJob.TokenSource))
                {                  
                       return;
                }
                Notify(nextPrintingJob, JobStatus.WaitingForRelease, "Waiting for release");
                await Task.Delay(1000);
            }

            // Needed when the loop above never ran, and it also catches a cancel requested during
            // its last delay.
            if (IsCancel(nextPrintingJob, nextPrintingJob.TokenSource))
            {
                 return;
            }
            // Rechecks the static pause flag, which another caller can set at any time. Unlike the
            // first loop, it posts no status while waiting.
            while (IsPaused)
            {
                if (IsCancel(nextPrintingJob, nextPrintingJob.TokenSource))
                {
                    return;
                }
                await Task.Delay(1000);
            }
            // Set before printing starts; the order stays where its print jobs point until it ends.
            // NotifyAndRename does nothing if the status already matches.
            NotifyAndRename(nextPrintingJob, JobStatus.ProcessingImage, "Printing...");
            // A TaskCanceledException, for example from a cancelled delay in CheckPauseAsync,
            // becomes CancelQueue. Any other exception, including an unknown minilab type or a
            // missing folder, goes to the error Notify, which shows a message box.
            try
            {
                await PrintJob(nextPrintingJob, minilab);
            }
            catch (TaskCanceledException)
            {
                Notify(nextPrintingJob, JobStatus.CancelQueue, "Cancelled");
            }
            catch (Exception ex)
            {
                await Notify(nextPrintingJob, ex, "Error");
            }
        }

        /// <summary>
        /// Sets ErrorProcessing without changing the job's Message, logs, raises the event and
        /// registers the error. It then shows a modal message box, so the returned task completes
        /// only after the user closes it.
        /// </summary>
        private async Task Notify(PrintingJob nextPrintingJob, Exception ex, string message)
        {
            nextPrintingJob.JobStatusSetting = JobStatus.ErrorProcessing;
            Log.Error("{exception}", ex);
            jobOrderEvent?.Invoke(this, new JobEventOrdersArgs(nextPrintingJob, message));
            await Registration.Registration.RegisterError(message, ex);
            MessageBox.Show(nextPrintingJob.OrderId + ": Error encountered" + Environment.NewLine + message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Its signature matches NotifyDelegate. With no exception it makes a plain status update,
        /// and otherwise it takes the error path. Because it is async void, a caller cannot wait
        /// for the error path or its message box.
        /// </summary>
        private async void Notify(PrintingJob nextPrintingJob, JobStatus jobStatus, string message, Exception exception)
        {
            if (exception == null)
            {
                Notify(nextPrintingJob, jobStatus, message);
            }
            else
            {
                await Notify(nextPrintingJob, exception, message);
            }
        }

        /// <summary>
        /// The plain status update. It sets status and message and raises the event, and renames no
        /// files.
        /// </summary>
        private void Notify(PrintingJob nextPrintingJob, JobStatus jobStatus, string message)
        {
            nextPrintingJob.JobStatusSetting = jobStatus;
            nextPrintingJob.Message = message;
            jobOrderEvent?.Invoke(this, new JobEventOrdersArgs(nextPrintingJob, message));
        }

        /// <summary>
        /// Returns early when the status already matches, so it raises no duplicate event or
        /// rename. Unlike Notify, it leaves the job's Message unchanged.
        /// </summary>
        private void NotifyAndRename(PrintingJob nextPrintingJob, JobStatus jobStatus, string message)
        {
            if (nextPrintingJob.JobStatusSetting == jobStatus)
            {
                return;
            }

            nextPrintingJob.JobStatusSetting = jobStatus;
            jobOrderEvent?.Invoke(this, new JobEventOrdersArgs(nextPrintingJob, message));
            // Input jobs of type Y, Z or A get the status and event but no file rename.
            switch (nextPrintingJob.MinilabInputJob.MinilabType)
            {
                case "Y":
                case "Z":
                case "A":
                    return;
                default:
                    break;
            }
            RenameHelper.Rename(nextPrintingJob.MinilabInputJob, jobStatus);
        }

        /// <summary>
        /// On a requested cancel it posts CancelQueue with an empty message and returns true, and
        /// the caller must then stop.
        /// </summary>
        private bool IsCancel(PrintingJob printingJob, CancellationTokenSource tokenSource)
        {
            if (tokenSource.IsCancellationRequested)
            {
                Notify(printingJob, JobStatus.CancelQueue, string.Empty);
                return true;
            }
            return false;
        }

        private async Task PrintJob(PrintingJob printingJob, MinilabOutput minilabOutput)
        {
            PrintOrder jobPrintOrder = printingJob.PrintOrder;
            PrintingStatus printOrderStatus = PrintingStatus.Starting;


            // With no print jobs it returns with no FinishJob, so the job keeps the
            // ProcessingImage status its caller set.
            if (jobPrintOrder.PrintJobs.Any() == false)
            {
                return;
            }


            if (!WorkingFileExists(printingJob))
            {
                // CleanUp handles the Starting status as no response. The job's message therefore
                // ends as "Error:No response", while "Missing file" goes only to the log.
                await FinishJob(minilabOutput, printingJob, printOrderStatus, 0, "Missing file");
                return;
            }

            // Totals the whole order before splitting. Quantities 2 and 3 give 5, which Print2Dpof
            // later receives as the overall count. A zero total ends the job with an error but
            // skips FinishJob, so no rename happens and the printer state is not reset.
            int count = jobPrintOrder.PrintJobs.Sum(p => p.Quantity);
            if (count == 0)
            {
                Notify(printingJob, JobStatus.ErrorProcessing, "Missing job or qty");
                return;
            }

            var splitOrderList = await SplitOrderHelper.GetSplitOrderList(minilabOutput, jobPrintOrder);
            if (!splitOrderList.Any()) { return; }

            // Parts are numbered "n/m" only when there is more than one.
            int splitCount = splitOrderList.Count;
            int splitCounter = 0;
            // Holds the quantity of the previous part, 0 for the first. CheckPauseAsync reports it
            // as the print count if it cancels: with parts of 4 and 6, a cancel while waiting for
            // the second part reports 4.
            int counter = 0;
            int totalPrints = 0;
            foreach (PrintOrder thisOrder in splitOrderList)
            {
                // Returns false when the user picks Cancel on a missing image or when every image
                // is skipped. This exit also skips FinishJob.
                if (!SetImageFileNames(thisOrder, printingJob.MinilabInputJob.WorkingFilename))
                {
                    NotifyAndRename(printingJob, JobStatus.ErrorProcessing, "Missing image");
                    return;
                }
                // False means a cancel that CheckPauseAsync has already finished. A cancel during
                // one of its delays throws instead and reaches the catch in PrintNextJobAsync.
                if (!await CheckPauseAsync(minilabOutput, printingJob, printingJob.TokenSource.Token, counter))
                {
                    return;
                }

                // Removes the jobs SetImageFileNames flagged. The returned count is not used.
                SetSkippedImages(thisOrder);
                GetIndexPrint(minilabOutput, thisOrder);


                // Taken after the skipped jobs are removed, so it counts only what this part will
                // print.
                counter = thisOrder.PrintJobs.Sum(p => p.Quantity);

                // OrderPause is nullable, and a null compares as not greater than 0, so no wait
                // happens. Otherwise this waits for the time set after an earlier S part on the
                // same minilab.
                if (minilabOutput.OrderPause > 0)
                {
                    await CheckDelay(printingJob, minilabOutput.MinilabId);
                }


                // W, 7, 8 and D print directly and use continue, so they skip the shared code
                // below. Only S falls through to PrintSurelabOrderController and SetDelay. Any other
                // type throws and is reported through the general catch.
                switch (minilabOutput.MinilabType)
                {
                    // The progress handler is attached only for this call. Removing it with a new
                    // delegate instance works because delegates compare equal by target and
                    // method.
                    case "W":
                        WinPrinting winPrinting = new();

                        ImageInterfaces.IccProfiles.ProfileSettings profileSettings = new();

                        winPrinting.WinPrintingEvent += new EventHandler<WinPrintProgress>(WinPrinting_WinPrintingEvent);
                        var result = await winPrinting.PrintWinPrintAsync(profileSettings, thisOrder, printingJob);
                        winPrinting.WinPrintingEvent -= new EventHandler<WinPrintProgress>(WinPrinting_WinPrintingEvent);

                        totalPrints += result.Prints;
                        printOrderStatus = result.Status;
                        continue;

                    // S only checks its folder here, then breaks to the shared code after the
                    // switch.
                    case "S":
                        if (string.IsNullOrWhiteSpace(minilabOutput.Folder))
                        {
                            Notify(thisOrder.printingJob, JobStatus.ErrorProcessing, "missing folder");
                            // The printer state is set to Idle before throwing, and the exception
                            // reaches the general catch in PrintNextJobAsync.
                            minilabOutput.PrinterStateStatus = ServiceReferences.PrinterState.Idle;
                            throw new NullReferenceException("missing folder");
                        }
                        break;

                    // Type 7 needs the controller PC name, and the part is sent to it as
                    // width-grouped sub-orders.
                    case "7":
                        if (minilabOutput.PcName == null)
                        {
                            throw new Exception("PCName not specified");
                        }
                        var resultSld = await PrintSldController(thisOrder, minilabOutput.PcName);
                        printOrderStatus = resultSld.Status;
                        totalPrints = resultSld.Prints;
                        continue;
                    // Type 8 returns only a status, so totalPrints is left as it was.
                    case "8":
                        if (minilabOutput.PcName == null)
                        {
                            throw new Exception("PCName not specified");
                        }
                        printOrderStatus = await PrintSld3000Controller(thisOrder, minilabOutput.PcName);
                        continue;
                    case "D":
                        if (string.IsNullOrWhiteSpace(minilabOutput.Folder))
                        {
                            Notify(thisOrder.printingJob, JobStatus.ErrorProcessing, "missing folder");
                            minilabOutput.PrinterStateStatus = ServiceReferences.PrinterState.Idle;
                            throw new NullReferenceException("missing folder");
                        }
                        // The printer state reads Receiving while the part is sent and
                        // ReadyToPrint after it returns.
                        minilabOutput.PrinterStateStatus = ServiceReferences.PrinterState.Receiving;

                        if (splitCount > 1)
                        {
                            // The pre-increment makes the first part 1. Order 1001 split in 3
                            // becomes "1001 1/3", then "1001 2/3", and so on.
                            thisOrder.OrderNumber = $"{thisOrder.OrderNumber} {++splitCounter}/{splitCount}";
                        }
                        var resultDpof = await PrintDpof(thisOrder, printingJob, counter, count, minilabOutput);

                        totalPrints += resultDpof.Prints;
                        printOrderStatus = resultDpof.Status;
                        minilabOutput.PrinterStateStatus = ServiceReferences.PrinterState.ReadyToPrint;
                        continue;

                    default:
                        throw new Exception("Unknown minilab");
                }
                if (splitCount > 1)
                {
                    thisOrder.OrderNumber = $"{thisOrder.OrderNumber} {++splitCounter}/{splitCount}";
                }
                var resultSurelab = await PrintSurelabOrderController(thisOrder, printingJob, counter, count, minilabOutput);
                totalPrints += resultSurelab.Prints;
                printOrderStatus = resultSurelab.Status;
                // Each S part sets the delay, so the next part, or the next job on this minilab,
                // waits in CheckDelay. With OrderPause 30, nothing starts there until 30 s after
                // this part returned.
                if (minilabOutput.OrderPause > 0)
                {
                    SetDelay(minilabOutput.OrderPause.Value, minilabOutput.MinilabId);
                }
            }

            // Only the last part's status reaches CleanUp. If part 1 returns Error and part 2
            // Finished, the job is handled as Finished.
            await FinishJob(minilabOutput, jobPrintOrder.printingJob, printOrderStatus, totalPrints, null);

            if (minilabOutput.OrderPause != null)
            {
                if (minilabOutput.OrderPause > 0)
                {
                    // Holds the caller for OrderPause seconds after the whole job, for example 30
                    // becomes 30000 ms.
                    await Task.Delay(minilabOutput.OrderPause.Value * 1000);
                }
            }


        }

        /// <summary>
        /// Forwards Windows printing progress as a plain status update with no rename.
        /// </summary>
        private void WinPrinting_WinPrintingEvent(object? sender, WinPrintProgress e)
        {
            Notify(e.PrintingJob, e.Status, e.Message);
        }

        /// <summary>
        /// OrderId takes the part's number, which may carry the "n/m" suffix. Exceptions from
        /// Print2Dpof become an Error with 0 prints and a notice, so they never reach the outer
        /// catch or its message box.
        /// </summary>
        private async Task<(PrintingStatus Status, int Prints)> PrintSurelabOrderController(PrintOrder printOrder, PrintingJob printingJob, int counter, int count, MinilabOutput minilabOutput)
        {
            printingJob.OrderId = printOrder.OrderNumber;
            try
            {
                return await DpofPrint.Print2Dpof(counter, count, printOrder, minilabOutput, Notify);
            }
            catch (Exception ex)
            {
                Notify(printOrder.printingJob, JobStatus.ErrorProcessing, "PrintSurelab: " + ex.Message);
            }
            return (PrintingStatus.Error, 0);
        }

        /// <summary>
        /// Works like PrintSurelabOrderController and differs only in its message prefix.
        /// </summary>
        private async Task<(PrintingStatus Status, int Prints)> PrintDpof(PrintOrder printOrder, PrintingJob printingJob, int counter, int count, MinilabOutput minilabOutput)
        {
            printingJob.OrderId = printOrder.OrderNumber;
            try
            {
                return await DpofPrint.Print2Dpof(counter, count, printOrder, minilabOutput, Notify);
            }
            catch (Exception ex)
            {
                Notify(printOrder.printingJob, JobStatus.ErrorProcessing, "PrintDpof: " + ex.Message);
            }
            return (PrintingStatus.Error, 0);
        }

        /// <summary>
        /// Print jobs are grouped by width, output surface and printer name, and every group is
        /// sent at once as its own sub-order. Results are read from the client's PrintingStatuses:
        /// any Error wins, then any Cancelled, and otherwise Finished. The total is summed before
        /// grouping, so it includes jobs in groups skipped for having no width.
        /// </summary>
        private async Task<(PrintingStatus Status, int Prints)> PrintSldController(PrintOrder printOrder, string minilabOutputPcName)
        {
            SldControllerOrderClient orderClient = new();
            orderClient.ReportOrderStatusEvent += OrderClient_ReportOrderStatusEvent;
            int totalPrints = printOrder.PrintJobs.Sum(p => p.Quantity);
            var orderGroups = printOrder.PrintJobs.GroupBy(p => new { p.WidthIn, p.SurfaceOut, p.PrinterName });
            var sendTasks = new List<Task>();
            foreach (var order in orderGroups)
            {
                // A group without a width is not sent, since the send call needs WidthIn.Value.
                if (order.Key.WidthIn == null)
                    continue;



                PrintOrder subOrder = new(printOrder, false)
                {
                    Surface = order.Key.SurfaceOut,
                    PrinterName = order.Key.PrinterName ?? string.Empty,
                    WidthIn = order.Key.WidthIn
                };
                // Appends the width to the order number with no separator.
                subOrder.OrderNumber += $"{order.Key.WidthIn}";
                subOrder.PrintJobs = order.ToList();

                // Records each sub-order's id on the parent order.
                printOrder.RemoteIds.Add(subOrder.Id);
                Task<PrintingStatus> result = orderClient.SendPrintOrderAsync(minilabOutputPcName, subOrder, order.Key.WidthIn.Value, Environment.MachineName, printOrder.TokenSource.Token);
                sendTasks.Add(result);
            }

            // If any send throws, the await rethrows. Unsubscribing is then skipped, and the
            // exception reaches the outer catch.
            await Task.WhenAll(sendTasks);
            orderClient.ReportOrderStatusEvent -= OrderClient_ReportOrderStatusEvent;

            if (orderClient.PrintingStatuses.Any(p => p.Value == PrintingStatus.Error))
            {
                // The final result goes through the same handler as the client's events, with a
                // null sender.
                OrderClient_ReportOrderStatusEvent(null!, new OrderStatus(printOrder, PrintingStatus.Error, printOrder.OrderNumber + " Error"));
                return (PrintingStatus.Error, 0);
            }

            if (orderClient.PrintingStatuses.Any(p => p.Value == PrintingStatus.Cancelled))
            {
                OrderClient_ReportOrderStatusEvent(null!, new OrderStatus(printOrder, PrintingStatus.Cancelled, printOrder.OrderNumber + " Cancelled"));
                return (PrintingStatus.Cancelled, 0);
            }
            OrderClient_ReportOrderStatusEvent(null!, new OrderStatus(printOrder, PrintingStatus.Finished, $"{printOrder.OrderNumber} Complete: {totalPrints} Prints", totalPrints));
            return (PrintingStatus.Finished, totalPrints);
        }

        /// <summary>
        /// Unlike the SLD path, this groups by input surface, sends every group including those
        /// with no width, records no remote ids and raises no final status event.
        /// </summary>
        private async Task<PrintingStatus> PrintSld3000Controller(PrintOrder printOrder, string minilabOutputPcName)
        {
            Sld3000ControllerClient orderClient = new();
            orderClient.ReportOrderStatusEvent += OrderClient_ReportOrderStatusEvent;
            var orderGroups = printOrder.PrintJobs.GroupBy(p => new { p.WidthIn, Surface = p.SurfaceIn, p.PrinterName });
            var sendTasks = new List<Task>();
            foreach (var order in orderGroups)
            {
                PrintOrder subOrder = new(printOrder, false)
                {
                    Surface = order.Key.Surface,
                    PrinterName = order.Key.PrinterName ?? string.Empty,
                    WidthIn = order.Key.WidthIn
                };
                subOrder.OrderNumber += $"{order.Key.WidthIn}";
                subOrder.PrintJobs = order.ToList();

                sendTasks.Add(orderClient.SendPageOrderAsync(minilabOutputPcName, subOrder, Environment.MachineName, printOrder.TokenSource.Token));
            }

            await Task.WhenAll(sendTasks);
            orderClient.ReportOrderStatusEvent -= OrderClient_ReportOrderStatusEvent;

            if (orderClient.PrintingStatuses.Any(p => p.Value == PrintingStatus.Error))
            {
                return PrintingStatus.Error;
            }

            if (orderClient.PrintingStatuses.Any(p => p.Value == PrintingStatus.Cancelled))
            {
                return PrintingStatus.Cancelled;
            }

            return PrintingStatus.Finished;
        }

        /// <summary>
        /// IdPreset must parse to a positive int. A failed parse gives 0 and does nothing. The
        /// original string, not the parsed number, is passed on as the prefix.
        /// </summary>
        private static void GetIndexPrint(MinilabOutput minilabOutput, PrintOrder order)
        {
            string? idPrefix = minilabOutput.IdPreset;
            if (!string.IsNullOrEmpty(idPrefix))
            {
                _ = int.TryParse(idPrefix, out int index);
                if (index > 0)
                {
                    minilabOutput.IdIndexEnum = OMInterfaces.Interfaces.OrderIndexEnum.PreIncrement;
                    if (minilabOutput.IdIndexEnum > 0)
                    {
                        OrderPrint.GetIndexPrint(minilabOutput.IdIndexEnum, order, 10d, 3.5, idPrefix);
                    }
                }
            }
        }

        /// <summary>
        /// An exception first goes through the error path, which shows a message box. The mapped
        /// status is still applied afterwards and replaces ErrorProcessing. PageEmbossing posts
        /// ErrorPrinting, then, since jobStatus stays Skipped, the last Notify sets Skipped with
        /// the same message.
        /// </summary>
        private async void OrderClient_ReportOrderStatusEvent(object sender, OrderStatus orderStatus)
        {
            if (orderStatus.exception != null)
            {
                await Notify(orderStatus.PrintOrder.printingJob, orderStatus.exception, orderStatus.Progress);
            }

            JobStatus jobStatus = JobStatus.Skipped;
            switch (orderStatus.PrintingStatus)
            {
                case PrintingStatus.Printing:
                    jobStatus = JobStatus.ProcessingImage;
                    break;
                case PrintingStatus.Starting:
                    jobStatus = JobStatus.WaitingForRelease;
                    break;
                case PrintingStatus.PageEmbossing:
                    Notify(orderStatus.PrintOrder.printingJob, JobStatus.ErrorPrinting, orderStatus.Progress);
                    break;

                case PrintingStatus.Error:
                    jobStatus = JobStatus.ErrorProcessing;
                    break;
                case PrintingStatus.Finished:
                    jobStatus = JobStatus.PrintJobComplete;
                    break;
                case PrintingStatus.Processing:
                    jobStatus = JobStatus.WaitingForPrinter;
                    break;
                case PrintingStatus.Cancelled:
                case PrintingStatus.CancelledAfterPrint:
                    jobStatus = JobStatus.CancelQueue;
                    break;
                case PrintingStatus.Timeout:
                    jobStatus = JobStatus.ErrorSendingPrintOrder;
                    break;
                default:
                    jobStatus = JobStatus.Skipped;
                    break;
            }
            Notify(orderStatus.PrintOrder.printingJob, jobStatus, orderStatus.Progress);
        }

        /// <summary>
        /// Adds or replaces the minilab's entry. secs 30 sets it to now plus 30 s.
        /// </summary>
        private void SetDelay(int secs, Guid minilabId)
        {
            if (!DelaySetters.ContainsKey(minilabId))
            {
                DelaySetters.Add(minilabId, DateTime.Now.AddSeconds(secs));
            }
            else
            {
                DelaySetters[minilabId] = DateTime.Now.AddSeconds(secs);
            }
        }

        /// <summary>
        /// Returns at once for a minilab with no entry. Otherwise it counts down once a second, and
        /// 4.3 s remaining shows "Waiting 5 secs".
        /// </summary>
        private async Task CheckDelay(PrintingJob printingJob, Guid minilabId)
        {
            if (!DelaySetters.ContainsKey(minilabId))
            {
                return;
            }
            DateTime lastDelay = DelaySetters[minilabId];
            while (DateTime.Now < lastDelay)
            {
                TimeSpan ts = lastDelay - DateTime.Now;
                Notify(printingJob, JobStatus.WaitingForPrinter, $"Waiting {ts.Seconds + 1} secs");
                await Task.Delay(1000);
            }
        }

        private async Task<bool> CheckPauseAsync(MinilabOutput minilabOutput, PrintingJob printingJob, CancellationToken cancellationToken, int counter)
        {
            // PrinterState is compared by its numeric value and then tested as flags. Offline wins
            // over Busy when both are set.
            while (minilabOutput.PrinterStateStatus > ServiceReferences.PrinterState.OperatorPanelOpen)
            {
                if (minilabOutput.PrinterStateStatus.Value.HasFlag(ServiceReferences.PrinterState.OfflineError))
                {
                    Notify(printingJob, JobStatus.ConnectionError, "Printer needs attention");
                }
                else if (minilabOutput.PrinterStateStatus.Value.HasFlag(ServiceReferences.PrinterState.Busy))
                {
                    Notify(printingJob, JobStatus.ConnectionError, "Printer is busy");
                }


                if (cancellationToken.IsCancellationRequested)
                {
                    await FinishJob(minilabOutput, printingJob, PrintingStatus.Cancelled, counter, "Cancelled");
                    return false;
                }

                // A cancel during this delay throws TaskCanceledException instead of returning
                // false.
                await Task.Delay(5000, cancellationToken);
            }


            // MaxQueueSize is in millions of ControllerSize units, so 2 waits while ControllerSize
            // is above 2,000,000. A value of 0 or less turns the check off.
            while (ImageFlowExpress6.Properties.Settings.Default.MaxQueueSize > 0 && minilabOutput.ControllerSize > ImageFlowExpress6.Properties.Settings.Default.MaxQueueSize * 1000000)
            {
                Notify(printingJob, JobStatus.ConnectionError, "Waiting for Controller queue to empty");
                await Task.Delay(5000, cancellationToken);
            }


            if (cancellationToken.IsCancellationRequested)
            {
                await FinishJob(minilabOutput, printingJob, PrintingStatus.Cancelled, counter, "Cancelled");
                return false;
            }

            while (IsPaused)
            {
                Notify(printingJob, JobStatus.Pause, "Paused");
                await Task.Delay(1000, cancellationToken);
            }


            // A single job can be paused on its own through its status (Paused, set by its hold
            // command). It waits here until something else changes that status.
            while (printingJob.JobStatusSetting == JobStatus.Paused)
            {
                await Task.Delay(1000, cancellationToken);
            }


            return true;
        }

        /// <summary>
        /// Statuses not listed here do nothing. On success the job's status is set directly without
        /// an event, and only S targets post a summary. With count 8, total 10 and ImageCount 3 the
        /// summary is "8/10 prints (3 images)" followed by the short time. An empty working
        /// filename turns the summary into ImageMissing.
        /// </summary>
        public async Task CleanUp(PrintingJob printingJob, PrintingStatus printOrderStatus, int count, string msg)
        {
            switch (printOrderStatus)
            {
                case PrintingStatus.Finished:
                case PrintingStatus.Done:
                case PrintingStatus.ChannelIsRunning:
                case PrintingStatus.Printed:
                    Log.Logger.Information("{order} {message} {count} prints", printingJob.PrintOrder.OrderNumber, msg, count);
                    RenameHelper.RenamePrinted(printingJob, JobStatus.PrintJobComplete);
                    printingJob.JobStatusSetting = JobStatus.PrintJobComplete;
                    if (printingJob.TargetMinilab != null && printingJob.TargetMinilab.MinilabType == "S")
                    {
                        // Summed over the job's print order as it stands now.
                        var total = printingJob.PrintOrder.PrintJobs.Sum(p => p.Quantity);
                        string message;
                        if (printingJob.ImageCount == 1)
                        {
                            message = $"({printingJob.ImageCount} image)";
                        }
                        else
                        {
                            message = $"({printingJob.ImageCount} images)";

                        }


                        if (printingJob.MinilabInputJob.WorkingFilename == "")
                        {
                            Notify(printingJob, JobStatus.ImageMissing, $"{count}/{total} prints {message} {DateTime.Now:t}");
                        }
                        else
                        {
                            Notify(printingJob, JobStatus.PrintJobComplete, $"{count}/{total} prints {message} {DateTime.Now:t}");
                        }
                    }

                    // Delays 1 s before returning, so FinishJob sets the printer state to
                    // ReadyToPrint 1 s after this.
                    await Task.Delay(1000);
                    break;

                case PrintingStatus.Error:
                case PrintingStatus.Failed:
                    RenameHelper.RenamePrinted(printingJob, JobStatus.ErrorProcessing);
                    Log.Logger.Error("{order} {message}", printingJob.PrintOrder.OrderNumber, msg);
                    // An empty working filename gets "Cannot rename job file". Otherwise only a
                    // job whose status is still below Completed gets ErrorPrinting with its last
                    // message.
                    if (string.IsNullOrEmpty(printingJob.MinilabInputJob.WorkingFilename))
                    {
                        Notify(printingJob, JobStatus.ErrorPrinting, "Cannot rename job file");
                    }
                    else if (printingJob.JobStatusSetting < JobStatus.Completed)
                    {
                        // A failure that left the job open, as a Windows printer's does, ends it
                        // here with its last message, so its printer is free again.
                        Notify(printingJob, JobStatus.ErrorPrinting, printingJob.Message);
                    }
                    break;
                case PrintingStatus.Cancelled:
                    RenameHelper.RenamePrinted(printingJob, JobStatus.CancelQueue);
                    Log.Logger.Information("{order} {message}", printingJob.PrintOrder.OrderNumber, msg);
                    break;
                case PrintingStatus.Starting:
                    // Starting means no part replied, so the job becomes ErrorProcessing and msg
                    // is logged.
                    Notify(printingJob, JobStatus.ErrorProcessing, "Error:No response");
                    Log.Logger.Error("{order} {message}", printingJob.PrintOrder.OrderNumber, msg);
                    break;
            }
        }

        private bool WorkingFileExists(PrintingJob printingJob)
        {
            // Type A input passes without a check. Other types need WorkingFilename to be an
            // existing directory.
            if (printingJob.MinilabInputJob.MinilabType == "A")
            {
                return true;
            }

            if (!Directory.Exists(printingJob.MinilabInputJob.WorkingFilename))
            {
                Notify(printingJob, JobStatus.ErrorProcessing, "Missing folder");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Posts CancelQueue before CleanUp when a cancel was requested. It always sets the printer
        /// to ReadyToPrint afterwards, whatever the status.
        /// </summary>
        private async Task FinishJob(MinilabOutput minilabOutput, PrintingJob printingJob, PrintingStatus printOrderStatus, int prints, string msg)
        {
            if (printingJob.TokenSource.IsCancellationRequested)
            {
                Notify(printingJob, JobStatus.CancelQueue, "Cancelled");
            }
            await CleanUp(printingJob, printOrderStatus, prints, msg);
            minilabOutput.PrinterStateStatus = ServiceReferences.PrinterState.ReadyToPrint;
        }

        private static int SetSkippedImages(PrintOrder printOrder)
        {
            int imagesSkipped = 0;
            // Copied to an array first, so the list is not changed while it is being enumerated.
            var skipImages = printOrder.PrintJobs.Where(p => p.Skip == true).ToArray();
            for (int i = 0; i < skipImages.Count(); i++)
            {
                printOrder.PrintJobs.Remove(skipImages[i]);
                imagesSkipped++;
            }
            return imagesSkipped;
        }

        /// <summary>
        /// Relative image names are joined onto the working folder in place. A missing file posts
        /// ErrorPrinting and asks the user: Cancel returns false at once, and OK flags the image to
        /// be skipped. All() is true on an empty list, so a part with no jobs also returns false.
        /// </summary>
        private bool SetImageFileNames(PrintOrder printOrder, string jobWorkingFilename)
        {
            foreach (PrintJob item in printOrder.PrintJobs)
            {
                if (!Path.IsPathRooted(item.ImageFilename))
                {
                    item.ImageFilename = Path.Combine(jobWorkingFilename, item.ImageFilename);
                }
                if (!File.Exists(item.ImageFilename))
                {
                    Notify(printOrder.printingJob, JobStatus.ErrorPrinting, "Missing image");
                    var result = MessageBox.Show($"{item.ImageFilename}{Environment.NewLine}" +
                       $"This file does not exist and will not be printed.{Environment.NewLine}" +
                       "Click OK to quit, click Cancel to cancel printing", "Missing file", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    if (result == MessageBoxResult.Cancel)
                    {
                        return false;
                    }
                    item.Skip = true;
                }
            }

            if (printOrder.PrintJobs.All(p => p.Skip == true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// FileName and Order are read when the args are created, and ThisPrintingJob refers to the
        /// job itself.
        /// </summary>
        public class JobEventOrdersArgs : EventArgs
        {
            public JobEventOrdersArgs(PrintingJob thisPrintingJob, string message)
            {
                ThisPrintingJob = thisPrintingJob;
                FileName = thisPrintingJob.MinilabInputJob.WorkingFilename;
                Order = thisPrintingJob.PrintOrder;
                Message = message;
            }

            public PrintingJob ThisPrintingJob { get; }
            public string FileName { get; }
            public PrintOrder Order { get; }
            public string Message { get; }
        }

        /// <summary>
        /// Has the same signature as the four-argument Notify overload.
        /// </summary>
        public delegate void NotifyDelegate(PrintingJob nextPrintingJob, JobStatus jobStatus, string message, Exception exception);
    }
}

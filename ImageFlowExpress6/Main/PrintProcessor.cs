/*
 * Moves loaded print jobs onto enabled target minilabs, one polling pass per GetJobs call. Each
 * job that has not been cancelled is checked for content, given an available printer through
 * FindPrinter.GetMinilab, marked Executing and handed to RunPrint. RunPrint is not awaited, so
 * later jobs are dispatched while earlier ones print. The four injected commands are re-evaluated
 * on the UI dispatcher as jobs start, fail or finish, so buttons bound to them track job state.
 */
using CommunityToolkit.Mvvm.Input;
using IfCommonData.Enums;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using ImageFlowExpress6.JobCollectionData;
using ImageFlowExpress6.PrintJobs;
using RpcService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ImageFlowExpress6.Main;

public class PrintProcessor
{
    private readonly IRelayCommand CancelCommand;
    private readonly IRelayCommand PriorityCommand;
    private readonly IRelayCommand AdjustCommand;
    private readonly IRelayCommand RemoveCommand;

    public PrintProcessor(IRelayCommand removeCommand, IRelayCommand cancelCommand, IRelayCommand priorityCommand, IRelayCommand adjustCommand)
    {
        CancelCommand = cancelCommand;
        PriorityCommand = priorityCommand;
        AdjustCommand = adjustCommand;
        RemoveCommand = removeCommand;
    }

    /// <summary>
    /// A pass with jobs ends after about 3.5 seconds of delay (500 plus 3000 ms). A pass with no
    /// jobs waits 3 seconds, and a paused pass returns after 1 second without touching the jobs.
    /// </summary>
    public async Task GetJobs()
    {
        var printingJobsToDo = JobData.GetLoadedJobs();

        if (printingJobsToDo.Any())
        {
            if (Printing.IsPaused)
            {
                await Task.Delay(1000).ConfigureAwait(false);
                return;
            }

            foreach (var printingJob in printingJobsToDo)
            {
                if (printingJob.TokenSource.IsCancellationRequested)
                {
                    printingJob.JobStatusSetting = JobStatus.Cancelled;
                }
                else
                {
                    await StartPrint(printingJob).ConfigureAwait(false);
                }
            }

            await Task.Delay(500).ConfigureAwait(false);
        }

        await Task.Delay(3000).ConfigureAwait(false);
    }

    private async Task StartPrint(PrintingJob printingJob)
    {
        if (!printingJob.PrintOrder.PrintJobs.Any())
        {
            printingJob.JobStatusSetting = JobStatus.ErrorRip;
            JobData.JobDataInstance.AddMessage2JobCollection(printingJob, "Missing order");
            return;
        }

        // The quantities of all print jobs are summed, for example 0 + 0 gives 0, and such an
        // order is rejected as having nothing to print.
        if (printingJob.PrintOrder.PrintJobs.Sum(p => p.Quantity) == 0)
        {
            printingJob.JobStatusSetting = JobStatus.ErrorRip;
            JobData.JobDataInstance.AddMessage2JobCollection(printingJob, "Nothing to print");
            return;
        }

        var minilabOutput = await GetMinilabOutput(printingJob);
        if (minilabOutput is null) return;

        printingJob.JobStatusSetting = JobStatus.Executing;
        printingJob.TargetMinilab = minilabOutput;
        // RunPrint is async void and is not awaited. StartPrint returns once the print reaches its
        // first await, and print exceptions are handled inside RunPrint.
        RunPrint(printingJob);
    }

    private async void RunPrint(PrintingJob printingJob)
    {
        await MainWindow.ThisDispatcher.InvokeAsync(() =>
        {
            CancelCommand.NotifyCanExecuteChanged();
            PriorityCommand.NotifyCanExecuteChanged();
            AdjustCommand.NotifyCanExecuteChanged();
        });

        try
        {
            await PrintJobAsync(printingJob, printingJob.TargetMinilab).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Any exception during printing is turned into ErrorRip with its message; the finally
            // block still refreshes RemoveCommand.
            printingJob.JobStatusSetting = JobStatus.ErrorRip;
            printingJob.Message = e.Message ?? "";
        }
        finally
        {
            await MainWindow.ThisDispatcher.InvokeAsync(() =>
            {
                RemoveCommand.NotifyCanExecuteChanged();
            });
        }
    }


    private static List<MinilabOutput> GetAvailablePrinters(long maxQueueSize)
    {
        var busyJobs = JobData.GetBusyMinilabs();
        // An output must be enabled. Type "7" outputs skip the busy and queue-size checks; others
        // must not be busy and must fit the limit, where a limit of 0 means no limit. The least
        // used outputs (lowest Prints) come first.
        return MinilabOutputData.TargetOutputs
            .Where(p => p.IsEnabled)
            .Where(p => (!busyJobs.Contains(p) && (maxQueueSize == 0 || p.ControllerSize <= maxQueueSize)) || p.MinilabType == "7")
            .OrderBy(p => p.Prints)
            .ToList();
    }

    private async Task<MinilabOutput?> GetMinilabOutput(PrintingJob printingJob)
    {
        // The setting is scaled by one million and computed as a long. For example, 2 gives
        // 2,000,000, so an output with ControllerSize 2,500,000 is left out.
        var availablePrinters = GetAvailablePrinters(Properties.Settings.Default.MaxQueueSize * 1000000L);
        if (!availablePrinters.Any())
        {
            // The job's status is left unchanged here; only a message is added.
            JobData.JobDataInstance.AddMessage2JobCollection(printingJob, "Waiting for an available printer");
            return null;
        }

        var (minilabOutput, message) = await FindPrinter.GetMinilab(printingJob, availablePrinters);
        if (minilabOutput is null)
        {
            // The handler is called directly, with this processor as the sender, to report why no
            // printer was chosen.
            PrinterNullEvent(this, new Printing.JobEventOrdersArgs(printingJob, message));
            return null;
        }

        return minilabOutput;
    }

    private async Task PrintJobAsync(PrintingJob printingJob, MinilabOutput minilab)
    {
        Printing printing = new();
        // A job cancelled after selection is cleaned up as a cancelled order and not printed.
        if (printingJob.TokenSource.IsCancellationRequested && printingJob.JobStatusSetting != JobStatus.Cancelled)
        {
            await printing.CleanUp(printingJob, PrintingStatus.Cancelled, 0, "Cancelled");
            printingJob.JobStatusSetting = JobStatus.Cancelled;
            return;
        }

        // The order event handler is attached only for the duration of PrintNextJobAsync, so its
        // per-file messages go to this job's collection.
        printing.jobOrderEvent += Print_jobOrderEvent;
        printingJob.JobStatusSetting = JobStatus.Executing;
        JobData.JobDataInstance.AddMessage2JobCollection(printingJob, "Start Printing");
        await printing.PrintNextJobAsync(printingJob, minilab);
        printing.jobOrderEvent -= Print_jobOrderEvent;
    }

    private void PrinterNullEvent(object sender, Printing.JobEventOrdersArgs jobEventArgs)
    {
        JobData.JobDataInstance.AddMessage2JobCollection(jobEventArgs.ThisPrintingJob, jobEventArgs.Message);

        if (jobEventArgs.ThisPrintingJob.JobStatusSetting == JobStatus.Printing)
        {
            // InvokeAsync calls here are not awaited; the UI updates are queued on the dispatcher
            // and this method returns at once.
            MainWindow.ThisDispatcher.InvokeAsync(() => MainWindow.ThisDataGrid.ScrollIntoView(jobEventArgs.ThisPrintingJob));
        }

        MainWindow.ThisDispatcher.InvokeAsync(() => { CancelCommand.NotifyCanExecuteChanged(); });

        if (jobEventArgs.ThisPrintingJob.JobStatusSetting == JobStatus.ErrorPrint)
        {
            MainWindow.ThisDispatcher.InvokeAsync(() => { RemoveCommand.NotifyCanExecuteChanged(); });
        }
    }

    private void Print_jobOrderEvent(object sender, Printing.JobEventOrdersArgs jobEventArgs)
    {
        // File name, order and message from the printing event are forwarded to JobData for
        // display against the job.
        JobData.AddMessage2JobCollection(jobEventArgs.ThisPrintingJob, jobEventArgs.FileName, jobEventArgs.Order, jobEventArgs.Message);
    }
}

/*
 * Keeps the process-wide list of printing jobs and answers status queries over it, with every read
 * and change of the list done under one static lock that WPF views also take once the singleton
 * exists. Jobs enter through the Add2JobCollection overloads with the next sequence number, get
 * orders and messages while they run, and leave through RemoveJobsPrinted or RemoveJob. Sequence
 * sets print order: GetLoadedJobs returns released waiting jobs in that order, and SwapSeq moves
 * one job to the front. Most queries return copied lists, so callers can loop over them after the
 * lock is released.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using IfCommonData.Enums;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using Serilog;
using Serilog.Events;

namespace ImageFlowExpress6.JobCollectionData;

public class JobData
{
    /// <summary>
    /// Created on the first read of JobDataInstance; until then the collection exists but is not
    /// registered for WPF cross-thread synchronization.
    /// </summary>
    private static JobData _jobData;

    /// <summary>
    /// Shared by every method here and by WPF bindings; C# locks are re-entrant, so IsInCollection
    /// can run inside code already holding it.
    /// </summary>
    private static readonly object JobLock = new();
    /// <summary>
    /// Last order number and message pair written by the instance AddMessage2JobCollection, used to
    /// skip logging an immediate repeat.
    /// </summary>
    private static LastMessageRecord LastMessage;

    public static ObservableCollection<PrintingJob> JobCollection { get; } = new();

    public static JobData JobDataInstance => _jobData ?? (_jobData = new JobData());

    private JobData()
    {
        // Makes WPF take JobLock whenever a bound view reads the collection, so worker threads can
        // add and remove jobs.
        BindingOperations.EnableCollectionSynchronization(JobCollection, JobLock);
    }

    /// <summary>
    /// Returns the first job with this id, or null when none matches.
    /// </summary>
    public static PrintingJob GetOrder(Guid orderId)
    {
        lock (JobLock)
        {
            return JobCollection.Where(p => p.JobPrintingId == orderId).FirstOrDefault();
        }
    }

    /// <summary>
    /// For seq 3, a waiting job at 2 gives true; with only 4 and 5 waiting the result is false.
    /// </summary>
    public static bool GetBeforeOrder(int seq)
    {
        lock (JobLock)
        {
            return JobCollection.Where(p => p.JobStatusSetting == JobStatus.Waiting).Any(p => p.Sequence < seq);
        }
    }

    /// <summary>
    /// Signals the cancellation token of each job in the list, whatever its status.
    /// </summary>
    public static void Cancel()
    {
        lock (JobLock)
        {
            foreach (var printingJob in JobCollection)
            {
                printingJob.TokenSource.Cancel();
            }
        }
    }

    public static List<PrintingJob> GetCancelling()
    {
        lock (JobLock)
        {
            return JobCollection.Where(p => p.JobStatusSetting == JobStatus.Cancelling).ToList();
        }
    }

    public static bool GetAnyPrinting()
    {
        lock (JobLock)
        {
            return JobCollection.Where(p => p.JobStatusSetting == JobStatus.Executing).Any();
        }
    }

    public static IList<PrintingJob> GetLoadedJobs()
    {
        lock (JobLock)
        {
            // Released waiting jobs, lowest sequence first, as a new list.
            return JobCollection.ToList().Where(p => p.JobStatusSetting == JobStatus.Waiting && p.Release)
                .OrderBy(p => p.Sequence).ToList();
        }
    }

    public static IEnumerable<MinilabOutput> GetBusyMinilabs()
    {
        lock (JobLock)
        {
            // Completed and later statuses are left out by enum order, so this relies on the order
            // of JobStatus values. The list is taken while the lock is held.
            return JobCollection.Where(p => p.TargetMinilab != null && p.JobStatusSetting < JobStatus.Completed)
                .Select(p => p.TargetMinilab).ToList();
        }
    }

    /// <summary>
    /// True while another job of the same input, such as another order of one hot folder, has not ended.
    /// </summary>
    public static bool AnyOtherOpenJob(PrintingJob printingJob)
    {
        lock (JobLock)
        {
            return JobCollection.Any(p => p != printingJob && p.MinilabInputJob == printingJob.MinilabInputJob
                                          && p.JobStatusSetting < JobStatus.Completed);
        }
    }

    public static IList<PrintingJob> GetWaitingJobs()
    {
        lock (JobLock)
        {
            // Everything except PrintJobComplete and Dispacted, so executing and paused jobs are
            // included too.
            return JobCollection.Where(p => p.JobStatusSetting != JobStatus.PrintJobComplete && p.JobStatusSetting != JobStatus.Dispacted).ToList();
        }
    }

    public static PrintingJob GetWinPrint(Guid printId)
    {
        lock (JobLock)
        {
            return JobCollection.Where(p => p.JobPrintingId == printId).FirstOrDefault();
        }
    }


    public static bool GetAnyPrintedJobs()
    {
        lock (JobLock)
        {
            return JobCollection.Any(p => p.JobStatusSetting == JobStatus.PrintJobComplete);
        }
    }

    public static void RemoveJobsPrinted()
    {
        lock (JobLock)
        {
            // Copied first, because removing from the collection while enumerating it would throw.
            var jobsToRemove = JobCollection.Where(p => p.JobStatusSetting == JobStatus.PrintJobComplete).ToList();

            foreach (var job in jobsToRemove)
            {
                // The job's token source is disposed before the job leaves the list.
                job.TokenSource.Dispose();
                JobCollection.Remove(job);
            }
        }
    }

    public static void RemoveJob(Guid id)
    {
        lock (JobLock)
        {
            var job = JobCollection.FirstOrDefault(p => p.JobPrintingId == id);
            // An unknown id is ignored.
            if (job == null) return;
            JobCollection.Remove(job);
        }
    }


    /// <summary>
    /// The list is copied under the lock before the loop, so hold commands changing a status don't
    /// alter it mid-loop.
    /// </summary>
    public static void HoldJobsPrinting()
    {
        List<PrintingJob> jobsToHold;
        lock (JobLock)
        {
            jobsToHold = JobCollection.Where(p => p.JobStatusSetting == JobStatus.Executing).ToList();
        }

        foreach (var job in jobsToHold)
        {
            job.HoldCommand?.Execute(job.OrderId);
        }
    }

    public static void UnHoldJobsPaused()
    {
        List<PrintingJob> jobsToUnHold;
        lock (JobLock)
        {
            jobsToUnHold = JobCollection.Where(p => p.JobStatusSetting == JobStatus.Paused).ToList();
        }

        foreach (var job in jobsToUnHold)
        {
            // Runs the same HoldCommand as HoldJobsPrinting, here on paused jobs, outside the
            // lock.
            job.HoldCommand?.Execute(job.OrderId);
        }
    }

    /// <summary>
    /// Throws when the job's input file name matches no job in the list; otherwise stores the
    /// working file and the order, and replaces the message only when one is given.
    /// </summary>
    public static void AddMessage2JobCollection(PrintingJob printingJob, string workingFile, PrintOrder order, string message = null)
    {
        if (printingJob.JobStatusSetting == JobStatus.PrintJobComplete)
        {
            // Completion is logged with the target minilab's name before the other checks run.
            Log.Information("{orderNumber}, {message}, {status}, {output}", order.OrderNumber, message, printingJob.JobStatusSetting, printingJob.TargetMinilab.Name);
        }

        if (printingJob == null)
        {
            throw new Exception("Invalid job");
        }

        if (!IsInCollection(printingJob.MinilabInputJob.Filename))
        {
            throw new Exception("Invalid job");
        }

        printingJob.MinilabInputJob.WorkingFilename = workingFile;
        if (message != null)
        {
            printingJob.Message = message;
        }
        printingJob.PrintOrder = order;
    }

    /// <summary>
    /// The given message is stored only when the job's input file is in the list; NoPrintJobs,
    /// Cancelled and Error then overwrite it with a fixed text, logged at warning, information and
    /// error level.
    /// </summary>
    public void AddMessage2JobCollection(PrintingJob printingJob, string message)
    {
        if (IsInCollection(printingJob.MinilabInputJob.Filename))
        {
            printingJob.Message = message;
        }

        switch (printingJob.JobStatusSetting)
        {
            case JobStatus.NoPrintJobs:
                printingJob.Message = "Nothing to print";
                Log.Write(LogEventLevel.Warning, "{orderNumber} {message}: {status}",
                    printingJob.OrderId, printingJob.Message, printingJob.JobStatusSetting);
                break;
            case JobStatus.Cancelled:
                printingJob.Message = "Cancelled";
                Log.Write(LogEventLevel.Information, "{orderNumber} {message}: {status}",
                    printingJob.OrderId, printingJob.Message, printingJob.JobStatusSetting);
                break;
            case JobStatus.Error:
                printingJob.Message = "Error";
                Log.Write(LogEventLevel.Error, "{orderNumber} {message}: {status}",
                    printingJob.OrderId, printingJob.Message, printingJob.JobStatusSetting);
                break;
        }

        // Records compare by value, so a second call with the same order number and passed message
        // is not logged again; the fixed status text takes no part in this check.
        var newMessage = new LastMessageRecord(printingJob.OrderId, message);
        if (!newMessage.Equals(LastMessage))
        {
            Log.Write(LogEventLevel.Information, "{orderNumber} {message}: {status}",
                printingJob.OrderId, message, printingJob.JobStatusSetting);
            LastMessage = newMessage;
        }
    }
    /// <summary>
    /// Moves job ahead of all waiting jobs: with waiting sequences 4, 5 and 7 and job at 7, they
    /// become 5, 6 and 8, job then gets 4, and the list is re-sorted by the elements' CompareTo.
    /// </summary>
    public static void SwapSeq(PrintingJob job)
    {
        lock (JobLock)
        {
            var jobs = JobCollection.Where(p => p.JobStatusSetting == JobStatus.Waiting).OrderBy(p => p.Sequence)
                .ToArray();
            if (!jobs.Any())
            {
                return;
            }

            var firstSeq = jobs.First().Sequence;
            foreach (var pj in jobs)
            {
                pj.Sequence++;
            }

            // Set even when job itself is not waiting.
            job.Sequence = firstSeq;
            // Sorted under the lock; each move raises collection change events for bound views.
            JobCollection.BubbleSort();
        }
    }

    public PrintingJob Add2JobCollection(MinilabInput minilabInputJob, PrintOrder printOrder)
    {
        lock (JobLock)
        {
            int sequence;
            // Next number after the highest in the list, so sequences 1, 2 and 5 give 6; the first
            // job gets 1.
            if (!JobCollection.Any())
            {
                sequence = 1;
            }
            else
            {
                sequence = JobCollection.Select(p => p.Sequence).Max() + 1;
            }

            var autoPrint = Properties.Settings.Default.AutoPrint;
            var newjob = new PrintingJob(minilabInputJob, printOrder, DateTime.Now,
                "Waiting for release", autoPrint, sequence);
            // Links the order back to its new job.
            printOrder.printingJob = newjob;
            // Added here under JobLock, which bound views take too; waiting on the UI thread while
            // holding it would deadlock with a UI thread waiting for the lock.
            JobCollection.Add(newjob);
            Log.Write(LogEventLevel.Information, "{orderNumber}: Adding {minilab}", newjob.OrderId, minilabInputJob.MinilabName);
        
            return newjob;
        }
    }

    public PrintingJob Add2JobCollection(MinilabInput minilabInputJob)
    {
        // The creation time is taken before waiting for the lock.
        var created = DateTime.Now;
        lock (JobLock)
        {
            int sequence;
            if (!JobCollection.Any())
            {
                sequence = 1;
            }
            else
            {
                sequence = JobCollection.Select(p => p.Sequence).Max() + 1;
            }

            var autoPrint = Properties.Settings.Default.AutoPrint;

            var newjob = new PrintingJob(minilabInputJob, created,
                "Waiting for release", "???", autoPrint, sequence);

            JobCollection.Add(newjob);
            Log.Write(LogEventLevel.Information, "{minilab} Adding: {message}", newjob.SourceMinilabName, newjob.Message);
        
            return newjob;
        }
    }

    /// <summary>
    /// Copies channel, order number, image count and order onto the job with this id and links both
    /// ways, then marks the order's job as Waiting.
    /// </summary>
    public void Update2JobCollection(Guid printingJobId, PrintOrder printOrder)
    {
        lock (JobLock)
        {
            var job = JobCollection.Where(p => p.JobPrintingId == printingJobId).FirstOrDefault();
            if (job != null)
            {
                job.Channel = printOrder.Channel;
                job.OrderId = printOrder.OrderNumber;
                job.ImageCount = printOrder.PrintJobs.Count();
                job.PrintOrder = printOrder;
                printOrder.printingJob = job;
            }
            // Set through printOrder.printingJob, so when no job has the id, the job the order
            // already links to is the one changed.
            printOrder.printingJob.JobStatusSetting = JobStatus.Waiting;
        }
    }


    private static bool IsInCollection(string filename)
    {
        lock (JobLock)
        {
            // Matches on input file name, not on job id.
            return JobCollection.Where(p => p.MinilabInputJob.Filename == filename).Any();
        }
    }

    /// <summary>
    /// Record equality compares both members by value.
    /// </summary>
    private record LastMessageRecord(string OrderNumber, string message);

}

/*
 * Drives the main window: a timer per source polls its input folder and hands new order folders to
 * the JobProcessor method for the source's type, while one background loop refreshes command
 * states on the dispatcher and passes jobs to the PrintProcessor. Timers and running-poll marks
 * live in static dictionaries keyed by source MinilabId, so every instance shares them. IsWatching
 * decides whether Watch creates or disposes timers; StartWatch starts the print loop once, and
 * Dispose stops both the loop and the timers. The job commands act on SelectedJob through JobData,
 * and Backup and Restore copy the database together with the user settings.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using ImageAdjust;
using ImageFlowData66.Data;
using ImageFlowExpress6.BackupRestore;
using ImageFlowExpress6.JobCollectionData;
using ImageFlowExpress6.Logs;
using ImageFlowExpress6.Matching;
using ImageFlowExpress6.PrintJobs;
using ImageInterfaces;
using Microsoft.Win32;
using Upgrade;
using ILogger = Serilog.ILogger;

namespace ImageFlowExpress6.Main.ViewModel;

/// <summary>
/// The main window's view data: the job list and its commands, the sources and targets, a poll timer
/// per source that hands new orders to the JobProcessor, and the print loop.
/// </summary>
public partial class JobsViewData : ObservableObject, IDisposable
{
    /// <summary>
    /// Poll period in seconds for a new timer, and the fallback when a stored wait time is null,
    /// zero or negative.
    /// </summary>
    private const int DefaultWaitTime = 5;
    /// <summary>
    /// One timer per source MinilabId; static, so every instance shares them, and GetOrAdd in Watch
    /// keeps a repeated call from starting a second timer.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, Timer> PollerTimers = new();
    /// <summary>
    /// Marks the inputs whose poll is running; only the key matters. A tick that finds its input
    /// here returns at once, so slow polls never overlap.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, int> Polling = new();

    private readonly JobProcessor _jobProcessor = new();
    private readonly PrintProcessor _printProcessor;
    /// <summary>
    /// Assigned once by StartWatch through ??=, so the print loop runs at most once per instance.
    /// </summary>
    private Task? _printLoop;
    /// <summary>
    /// Checked at the top of every print loop pass; Dispose sets it to end the loop after its
    /// current pass.
    /// </summary>
    private bool _disposed;

    public ILogger Logger { get; set; } = Serilog.Log.Logger;
    /// <summary>
    /// Polling and the print loop both do nothing while this is false, even with IsWatching true.
    /// </summary>
    public bool CanWatch { get; set; }
    /// <summary>
    /// Captured from the constructing thread; the print loop runs Refresh through it because the
    /// loop itself runs on a background task.
    /// </summary>
    public Dispatcher ParentDispatcher { get; set; } = Dispatcher.CurrentDispatcher;

    [ObservableProperty] private string _statusMessage = string.Empty;

    /// <summary>
    /// StopWatching uses this value directly as its can-execute, and a change re-evaluates both
    /// start and stop.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartWatchingCommand), nameof(StopWatchingCommand))]
    private bool _isWatching;

    /// <summary>
    /// A new selection re-evaluates every command that acts on the selected job.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CancelJobCommand), nameof(PriorityCommand), nameof(AdjustCommand),
        nameof(RemoveCommand), nameof(HoldCommand), nameof(ReleaseCommand))]
    private PrintingJob? _selectedJob;

    [ObservableProperty] private Minilab? _selectedSource;
    [ObservableProperty] private Minilab? _selectedTarget;
    [ObservableProperty] private bool _isPaused;

    public ObservableCollection<PrintingJob> Jobs => JobData.JobCollection;
    public ObservableCollection<MinilabInput> Sources => MinilabOutputData.SourceMinilabs;
    public ObservableCollection<MinilabOutput> Targets => MinilabOutputData.TargetOutputs;

    public JobsViewData()
    {
        // Only the access matters; the value is discarded, so JobDataInstance is read before the
        // PrintProcessor is built.
        _ = JobData.JobDataInstance;
        // The PrintProcessor gets this instance's own generated command objects, the same ones
        // this view data exposes.
        _printProcessor = new PrintProcessor(RemoveCommand, CancelJobCommand, PriorityCommand, AdjustCommand);
    }

    #region Watching

    public bool AnyTempOrders()
    {
        // False both when no folder holds a temp order and when the inputs cannot be read, since
        // GetInputFolders then returns an empty list.
        return GetInputFolders().Any(p => RenameHelper.GetTempOrders(p).Any());
    }

    /// <summary>
    /// Moves the orders a previous run left queued back into their input folders, where the watchers find them.
    /// </summary>
    public void GetTempOrders()
    {
        // Each order is restored in its own try, so one failure is logged and the rest are still
        // restored.
        foreach (var order in GetInputFolders().SelectMany(RenameHelper.GetTempOrders))
        {
            try
            {
                RenameHelper.RestoreTempOrder(order);
            }
            catch (Exception e)
            {
                Logger.Error(e, "{message} {order}", "Cannot restore order", order);
            }
        }
    }

    private static List<string> GetInputFolders()
    {
        IImageflowData data = new DataV66();
        try
        {
            // Task.Run starts the read on the thread pool before Result blocks, so its awaits do
            // not need the calling thread's synchronization context; inputs with a null or empty
            // Folder are dropped, and a failed read lands in the catch below.
            return Task.Run(data.Inputs).Result.Where(p => !string.IsNullOrEmpty(p.Folder)).Select(p => p.Folder!).ToList();
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "{message}", "Cannot read inputs");
            // An unreadable database yields no folders instead of an error for the caller.
            return [];
        }
    }

    /// <summary>
    /// Starts or stops the poll timer of every source, as IsWatching says.
    /// </summary>
    public void Watch()
    {
        foreach (var source in MinilabOutputData.SourceMinilabs)
        {
            if (IsWatching)
            {
                // A new timer fires at once and then every DefaultWaitTime seconds; an existing
                // one is kept as it is, so repeated Watch calls neither duplicate nor reset it.
                // The callback discards the PollAsync task, which logs its own errors.
                PollerTimers.GetOrAdd(source.MinilabId, _ => new Timer(_ => _ = PollAsync(source.MinilabId), null,
                    TimeSpan.Zero, TimeSpan.FromSeconds(DefaultWaitTime)));
                // Runs without await and may later change the period to the source's stored wait
                // time; this happens for existing timers too.
                _ = SetWaitTimeAsync(source);
            }
            else if (PollerTimers.TryRemove(source.MinilabId, out var timer))
            {
                // The timer is disposed and forgotten, so the next start creates a fresh one that
                // polls immediately.
                timer.Dispose();
            }
        }

        StatusMessage = IsWatching ? "Watching" : "Stopped";
    }

    /// <summary>
    /// Hot folders are polled with the wait time stored in their settings.
    /// </summary>
    private async Task SetWaitTimeAsync(MinilabInput source)
    {
        // Only types Z and Y store a wait time; every other source keeps the DefaultWaitTime
        // period.
        if (source.MinilabType is not ("Z" or "Y")) return;
        try
        {
            IImageflowData data = new DataV66();
            // Z reads the hot folder settings and Y the hot folder size settings; either one
            // supplies WaitTime in seconds.
            var settings = source.MinilabType == "Z"
                ? await data.GetHotFolderSettings(source.MinilabId)
                : await data.GetHotFolderSizeSettings(source.MinilabId);
            SetPollerTimer(source.MinilabId, settings.WaitTime);
        }
        catch (Exception e)
        {
            // After a failed read the timer keeps its current period.
            Logger.Error(e, "{message} {input}", "Cannot read the wait time", source.MinilabName);
        }
    }

    /// <summary>
    /// Sets how often an input's folder is polled, in seconds.
    /// </summary>
    public static void SetPollerTimer(Guid inputId, int? waitTime)
    {
        // Does nothing for an input without a timer, as when watching is stopped.
        if (PollerTimers.TryGetValue(inputId, out var timer))
        {
            // waitTime 30 gives 30 seconds; null, 0 or -3 fall back to DefaultWaitTime, 5 seconds.
            var period = TimeSpan.FromSeconds(waitTime is > 0 ? waitTime.Value : DefaultWaitTime);
            // Due time and period are both reset, so the next poll comes one full period from now.
            timer.Change(period, period);
        }
    }

    /// <summary>
    /// Hands the new orders of one source to the JobProcessor method of its type; a poll still running is not overlapped.
    /// </summary>
    private async Task PollAsync(Guid inputId)
    {
        // The source is looked up on every tick, so one no longer in SourceMinilabs just ends the
        // tick.
        var source = MinilabOutputData.SourceMinilabs.FirstOrDefault(p => p.MinilabId == inputId);
        // TryAdd comes last, so an early return on the other checks never leaves a mark behind;
        // only after a successful TryAdd does the finally block clear it. A failed TryAdd means a
        // poll for this input is still running.
        if (source is null || !CanWatch || !Directory.Exists(source.Folder) || !Polling.TryAdd(inputId, 0)) return;
        try
        {
            // RenameHelper's state folders are skipped; only the other subfolders are handed on.
            var folders = Directory.GetDirectories(source.Folder).Where(p => !RenameHelper.IsStateFolder(p)).ToList();
            switch (source.MinilabType)
            {
                // Each type calls its JobProcessor method only when there is something to read; an
                // unknown type reads nothing.
                case "Z": if (folders.Any()) await _jobProcessor.GetHotFolder(source, folders); break;
                case "Y": if (folders.Any()) await _jobProcessor.GetHotFolderSize(source, folders); break;
                // Only the folders the Noritsu hot folder model's filter (*.r) names are ready.
                case "H": if (folders.Where(p => p.EndsWith(".r", StringComparison.OrdinalIgnoreCase)).ToList() is { Count: > 0 } ready) await _jobProcessor.GetNoritsuHotFolder(source, ready); break;
                case "F": if (folders.Any()) await _jobProcessor.GetFujiC8(source, folders); break;
                // PDF inputs are files in the input folder itself, so the check looks at files and
                // passes the folder alone as a one-item list.
                case "A": if (Directory.GetFiles(source.Folder).Any(p => p.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))) await _jobProcessor.GetPdf(source, [source.Folder]); break;
                case "N": if (folders.Any()) _jobProcessor.GetNoritsu(source, folders); break;
                case "M": if (folders.Any()) await _jobProcessor.GetXml(source, folders); break;
            }
        }
        catch (Exception e)
        {
            // The error is logged for this tick only; the next tick tries again.
            Logger.Error(e, "{message} {folder}", "Cannot read input folder", source.Folder);
        }
        finally
        {
            // Runs after success and failure alike, so the next tick can poll this input again.
            Polling.TryRemove(inputId, out _);
        }
    }

    /// <summary>
    /// Starts the print loop, which hands loaded jobs to the printers while watching.
    /// </summary>
    public void StartWatch()
    {
        // ??= starts the loop on the first call only; later calls do nothing.
        _printLoop ??= Task.Run(async () =>
        {
            while (!_disposed)
            {
                try
                {
                    // Job statuses change on other threads, so the commands are re-checked on each pass.
                    await ParentDispatcher.InvokeAsync(Refresh);
                    // Jobs are handed on only while watching, CanWatch is set and
                    // Printing.IsRunning holds; otherwise the loop waits one second before
                    // checking again.
                    if (IsWatching && CanWatch && Printing.IsRunning)
                    {
                        await _printProcessor.GetJobs();
                    }
                    else
                    {
                        await Task.Delay(1000);
                    }
                }
                catch (Exception e)
                {
                    // A failed pass is followed by a one-second pause, so a repeating error does
                    // not spin the loop.
                    Logger.Error(e, "{message}", "Print loop pass failed");
                    await Task.Delay(1000);
                }
            }
        });
    }

    /// <summary>
    /// Re-raises CanExecuteChanged for commands whose conditions depend on job statuses and
    /// JobData, which change without any SelectedJob or IsWatching change; RemovePrinted is
    /// re-evaluated only here.
    /// </summary>
    public void Refresh()
    {
        CancelJobCommand.NotifyCanExecuteChanged();
        PriorityCommand.NotifyCanExecuteChanged();
        AdjustCommand.NotifyCanExecuteChanged();
        RemoveCommand.NotifyCanExecuteChanged();
        RemovePrintedCommand.NotifyCanExecuteChanged();
        HoldCommand.NotifyCanExecuteChanged();
        ReleaseCommand.NotifyCanExecuteChanged();
        StartWatchingCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanStartWatch))]
    private void StartWatching()
    {
        IsWatching = true;
        Watch();
    }

    /// <summary>
    /// Needs watching off and at least one loaded source and one loaded target.
    /// </summary>
    private bool CanStartWatch() => !IsWatching && MinilabOutputData.SourceMinilabs.Any() && MinilabOutputData.TargetOutputs.Any();

    [RelayCommand(CanExecute = nameof(IsWatching))]
    private void StopWatching()
    {
        IsWatching = false;
        Watch();
    }

    #endregion

    #region Job actions

    public async Task Cancel(PrintingJob printingJob)
    {
        // The status has to be read before it is overwritten with Cancelling, because it decides
        // below whether this method finishes the job itself.
        var waiting = printingJob.JobStatusSetting == JobStatus.Waiting;
        printingJob.JobStatusSetting = JobStatus.Cancelling;
        // Cancelling this source also cancels PrintOrder.TokenSource for an order whose
        // printingJob is this job, since the order hands out the job's source.
        await printingJob.TokenSource.CancelAsync();
        // A job that has not started ends here as a cancelled job does; a printing one ends in Printing.
        if (waiting)
        {
            // CleanUp records the job as Cancelled; the job then stays in CancelQueue until
            // RemoveCancelled clears it.
            await new Printing().CleanUp(printingJob, RpcService.PrintingStatus.Cancelled, 0, "Cancelled");
            printingJob.JobStatusSetting = JobStatus.CancelQueue;
            printingJob.Message = "Cancelled";
        }
    }

    public void Cancel()
    {
        JobData.Cancel();
    }

    public void RemoveCancelled()
    {
        // Jobs in Cancelled and in CancelQueue are removed; jobs in any other status stay.
        foreach (var job in JobData.GetWaitingJobs().Where(p => p.JobStatusSetting is JobStatus.Cancelled or JobStatus.CancelQueue))
        {
            JobData.RemoveJob(job.JobPrintingId);
        }
    }

    /// <summary>
    /// Moves the orders still waiting back into their input folders, so the next start finds them.
    /// </summary>
    public void ResetWaitingJobs()
    {
        // Only Waiting and WaitingForRelease orders are moved back, found by their working file
        // name; the jobs stay in the list.
        foreach (var job in JobData.GetWaitingJobs().Where(p => p.JobStatusSetting is JobStatus.Waiting or JobStatus.WaitingForRelease))
        {
            RenameHelper.RestoreTempOrder(job.MinilabInputJob.WorkingFilename);
        }
    }

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private async Task CancelJob()
    {
        await Cancel(SelectedJob!);
    }

    /// <summary>
    /// Relies on JobStatus order: any status below Completed counts as unfinished, and a job
    /// already Cancelling cannot be cancelled again.
    /// </summary>
    private bool CanCancel() => SelectedJob is not null && SelectedJob.JobStatusSetting < JobStatus.Completed
                                && SelectedJob.JobStatusSetting != JobStatus.Cancelling;

    [RelayCommand(CanExecute = nameof(CanPriority))]
    private void Priority()
    {
        JobData.SwapSeq(SelectedJob!);
    }

    /// <summary>
    /// Priority and Adjust share this test, so both act on Waiting jobs only.
    /// </summary>
    private bool CanPriority() => SelectedJob?.JobStatusSetting == JobStatus.Waiting;

    [RelayCommand(CanExecute = nameof(CanPriority))]
    private void Adjust()
    {
        var job = SelectedJob!;
        var adjustWindow = new AdjustWindow(job.MinilabInputJob.WorkingFilename, job.JobPrintingId, job.PrintOrder,
            job.JobStatusSetting, new AdjustValuesEventArgs(Properties.Settings.Default.MasterAdjust));
        // The Release choice from the dialog is copied to the job when the window closes.
        adjustWindow.OnClose += (_, args) => job.Release = args.Release;
        adjustWindow.ShowDialog();
    }

    [RelayCommand(CanExecute = nameof(CanRemove))]
    private void Remove()
    {
        JobData.RemoveJob(SelectedJob!.JobPrintingId);
    }

    /// <summary>
    /// Any job not Executing or Printing may be removed, including waiting and finished ones.
    /// </summary>
    private bool CanRemove() => SelectedJob is not null && SelectedJob.JobStatusSetting != JobStatus.Executing
                                && SelectedJob.JobStatusSetting != JobStatus.Printing;

    [RelayCommand(CanExecute = nameof(CanHold))]
    private void Hold()
    {
        // Runs the job's own Hold command, which pauses an active job or resumes a paused one;
        // that command does not read the OrderId parameter.
        SelectedJob!.HoldCommand.Execute(SelectedJob.OrderId);
    }

    /// <summary>
    /// Same test the job's own Hold uses before pausing: a target minilab is set and the status is
    /// below Cancelling.
    /// </summary>
    private bool CanHold() => SelectedJob is { TargetMinilab: not null, JobStatusSetting: < JobStatus.Cancelling };

    [RelayCommand(CanExecute = nameof(CanRelease))]
    private void Release()
    {
        // Toggles Release; CanRelease allows this only for Waiting and WaitingForRelease jobs.
        SelectedJob!.Release = !SelectedJob.Release;
    }

    private bool CanRelease() => SelectedJob?.JobStatusSetting is JobStatus.Waiting or JobStatus.WaitingForRelease;

    [RelayCommand(CanExecute = nameof(CanRemovePrinted))]
    private void RemovePrinted()
    {
        JobData.RemoveJobsPrinted();
    }

    /// <summary>
    /// Static and based on JobData alone, so it is re-evaluated only when Refresh runs.
    /// </summary>
    private static bool CanRemovePrinted() => JobData.GetAnyPrintedJobs();

    [RelayCommand]
    private void Pause()
    {
        // Printing.IsPaused is static, so the pause applies to all printing; IsPaused mirrors it
        // for the view.
        Printing.IsPaused = !Printing.IsPaused;
        IsPaused = Printing.IsPaused;
        if (IsPaused)
        {
            // Pausing holds the jobs that are printing; resuming releases the paused ones.
            JobData.HoldJobsPrinting();
        }
        else
        {
            JobData.UnHoldJobsPaused();
        }
        StatusMessage = IsPaused ? "Paused" : "Watching";
    }

    #endregion

    #region Screens

    [RelayCommand]
    private void OpenSettings(Minilab? minilab)
    {
        // A null parameter opens nothing.
        if (minilab is null) return;
        new Settings.Settings(minilab).ShowDialog();
    }

    [RelayCommand]
    private void OpenChannelMatch()
    {
        if (SelectedSource is null || SelectedTarget is null)
        {
            // Channel matching needs both a source and a target selected.
            MessageBox.Show("Select a source and a target", "Channel match", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        new ChannelMatch(FindPrinter.MissingChannels, SelectedSource, SelectedTarget).ShowDialog();
    }

    [RelayCommand]
    private void MinilabSetup()
    {
        // The dialog is told whether jobs are still waiting; Watch then aligns the timers with the
        // sources as they stand after it closes.
        new DialogService().ShowDialog(JobData.GetWaitingJobs().Any(), Logger);
        Watch();
    }

    [RelayCommand]
    private static void ShowLog() => LogsView.ShowLog();

    [RelayCommand]
    private static void ShowLogFolder() => LogsView.ShowFolder();

    [RelayCommand]
    private static async Task ClearCounts() => await MainWindow.ClearPrintCounts();

    /// <summary>
    /// Copies the database to the chosen file, and the user settings beside it as JSON.
    /// </summary>
    [RelayCommand]
    private async Task Backup()
    {
        var dlg = new SaveFileDialog { Filter = "Backup (*.db)|*.db", FileName = "ImageFlowBackup.db" };
        if (dlg.ShowDialog() != true) return;
        try
        {
            // A previous backup's pooled connection still holds the file.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // An existing file is deleted first, so the backup writes a new file.
            if (File.Exists(dlg.FileName)) File.Delete(dlg.FileName);
            var report = await new ImageFlowData66.Data.BackupRestore().Backup(dlg.FileName);
            // The settings go beside the backup under its name plus .json, e.g.
            // ImageFlowBackup.db.json, which is where Restore looks for them.
            await File.WriteAllTextAsync(dlg.FileName + ".json", JsonSerializer.Serialize(SettingsUpdate.GetSettings()));
            ShowReport("Backup", report);
        }
        catch (Exception e)
        {
            ShowError("Backup", e);
        }
    }

    /// <summary>
    /// Restores the database from a backup file (of any version the upgrade reads), and the user settings beside it.
    /// </summary>
    [RelayCommand]
    private async Task Restore()
    {
        var dlg = new OpenFileDialog { Filter = "Backup (*.db)|*.db|All files (*.*)|*.*" };
        if (dlg.ShowDialog() != true) return;
        try
        {
            // The database is restored through the upgrade path; settings are restored only when
            // the matching .json file sits beside it.
            var report = await new CheckUpgrade(Logger).Restore(dlg.FileName);
            if (File.Exists(dlg.FileName + ".json"))
            {
                SettingsUpdate.SetSettings(JsonSerializer.Deserialize<Dictionary<string, string>>(await File.ReadAllTextAsync(dlg.FileName + ".json"))!);
            }
            // Inputs and outputs are reloaded from the restored database, and Watch then sets up
            // timers for them.
            await MinilabsData.LoadInputsOutputs(true);
            Watch();
            ShowReport("Restore", report);
        }
        catch (Exception e)
        {
            ShowError("Restore", e);
        }
    }

    private void ShowError(string title, Exception e)
    {
        Logger.Error(e, "{error}", title);
        MessageBox.Show(e.Message, title, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    private static void ShowReport(string title, IList<IfCommonData.Upgrade.UpgradeReport> report)
    {
        // With items A and B succeeding and C failing, the message reads "Failed: C" as a warning;
        // with no failures it reads, for example, "Backup done".
        var failed = report.Where(p => !p.Success).Select(p => p.Item).ToList();
        MessageBox.Show(failed.Any() ? "Failed: " + string.Join(", ", failed) : title + " done", title,
            MessageBoxButton.OK, failed.Any() ? MessageBoxImage.Warning : MessageBoxImage.Information);
    }

    #endregion

    public void Dispose()
    {
        // Ends the print loop after its current pass.
        _disposed = true;
        // The timers are static, so disposing any instance stops polling for all instances;
        // clearing the dictionary lets a later Watch create new timers.
        foreach (var timer in PollerTimers.Values)
        {
            timer.Dispose();
        }
        PollerTimers.Clear();
        GC.SuppressFinalize(this);
    }
}

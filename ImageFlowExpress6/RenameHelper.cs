using IfCommonData.Enums;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using ImageFlowExpress6.JobCollectionData;
using Serilog;

namespace ImageFlowExpress6;

/// <summary>
/// Moves an order file or folder into a subfolder of its input folder named after its state, so the
/// watchers pass it over: order1 becomes Loaded\order1 while it is queued and PrintJobComplete\order1
/// once printed. Orders a previous run left in a state that is not final are found again as temp orders.
/// </summary>
public static class RenameHelper
{
    private static readonly JobStatus[] FinalStates = [JobStatus.PrintJobComplete, JobStatus.ErrorProcessing, JobStatus.CancelQueue];

    /// <summary>
    /// Moves the order to its loaded state and points WorkingFilename at it; throws when it can't.
    /// </summary>
    public static void RenameLoaded(MinilabInput minilabInput, JobStatus jobStatus)
    {
        minilabInput.WorkingFilename = Move(minilabInput.WorkingFilename, GetStatePath(minilabInput.Filename, jobStatus));
    }

    /// <summary>
    /// Moves the order to the final state it has reached; while it prints it stays where its print
    /// jobs point. On failure it stays where it is.
    /// </summary>
    public static void Rename(MinilabInput minilabInput, JobStatus jobStatus)
    {
        if (!FinalStates.Contains(jobStatus)) return;
        try
        {
            minilabInput.WorkingFilename = Move(minilabInput.WorkingFilename, GetStatePath(minilabInput.Filename, jobStatus));
        }
        catch (Exception e)
        {
            Log.Error(e, "{message} {file}", "Cannot rename work file", minilabInput.WorkingFilename);
        }
    }

    /// <summary>
    /// Ends the order on disk: deleted when it printed and its input deletes on success, else moved to
    /// its final state. WorkingFilename is empty when that fails. The orders of one hot folder share
    /// its input, so it stays until the last of their jobs has ended.
    /// </summary>
    public static void RenamePrinted(PrintingJob printingJob, JobStatus jobStatus)
    {
        var minilabInput = printingJob.MinilabInputJob;
        if (JobData.AnyOtherOpenJob(printingJob)) return;
        try
        {
            if (jobStatus == JobStatus.PrintJobComplete && minilabInput.FileDeleteMode == DeleteMode.Success)
            {
                if (Directory.Exists(minilabInput.WorkingFilename))
                {
                    Directory.Delete(minilabInput.WorkingFilename, true);
                }
                else
                {
                    File.Delete(minilabInput.WorkingFilename);
                }
                return;
            }

            minilabInput.WorkingFilename = Move(minilabInput.WorkingFilename, GetStatePath(minilabInput.Filename, jobStatus));
        }
        catch (Exception e)
        {
            Log.Error(e, "{message} {file}", "Cannot rename work file", minilabInput.WorkingFilename);
            minilabInput.WorkingFilename = string.Empty;
        }
    }

    /// <summary>
    /// Removes the state folders of an input folder that hold nothing any more.
    /// </summary>
    public static void DeleteHotfolderTempFolder(string folder)
    {
        foreach (var stateFolder in Directory.Exists(folder) ? Directory.GetDirectories(folder) : [])
        {
            if (IsStateFolder(stateFolder) && !Directory.EnumerateFileSystemEntries(stateFolder).Any())
            {
                Directory.Delete(stateFolder);
            }
        }
    }

    /// <summary>
    /// True for a subfolder named after a state (a member's name, not a number), which holds orders in
    /// that state and which the watchers skip.
    /// </summary>
    public static bool IsStateFolder(string path)
    {
        return Enum.GetNames<JobStatus>().Contains(Path.GetFileName(path));
    }

    /// <summary>
    /// The orders of an input folder that a previous run left queued or printing.
    /// </summary>
    public static IList<string> GetTempOrders(string folder)
    {
        if (!Directory.Exists(folder)) return [];
        return Directory.GetDirectories(folder)
            .Where(p => IsStateFolder(p) && !FinalStates.Contains(Enum.Parse<JobStatus>(Path.GetFileName(p))))
            .SelectMany(Directory.GetFileSystemEntries)
            .ToList();
    }

    /// <summary>
    /// Moves a temp order back into its input folder, where the watcher finds it again.
    /// </summary>
    public static string RestoreTempOrder(string path)
    {
        var folder = Path.GetDirectoryName(Path.GetDirectoryName(path))!;
        return Move(path, Path.Combine(folder, Path.GetFileName(path)));
    }

    private static string GetStatePath(string filename, JobStatus jobStatus)
    {
        var stateFolder = Path.Combine(Path.GetDirectoryName(filename)!, jobStatus.ToString());
        Directory.CreateDirectory(stateFolder);
        return Path.Combine(stateFolder, Path.GetFileName(filename));
    }

    /// <summary>
    /// Moves to a free name, keeping the extension, when the name is taken: order1 (1) after order1.
    /// </summary>
    private static string Move(string from, string to)
    {
        if (from == to) return to;
        var name = Path.Combine(Path.GetDirectoryName(to)!, Path.GetFileNameWithoutExtension(to));
        var extension = Path.GetExtension(to);
        for (var n = 1; Path.Exists(to); n++)
        {
            to = $"{name} ({n}){extension}";
        }
        if (Directory.Exists(from))
        {
            Directory.Move(from, to);
        }
        else
        {
            File.Move(from, to);
        }
        return to;
    }
}

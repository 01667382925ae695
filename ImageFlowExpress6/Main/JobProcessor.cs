/*
 * Turns incoming files and folders in several minilab order formats into print jobs held in the
 * shared JobData collection. Each public method walks a list of paths, and GetMinilabInputRename
 * makes a separate MinilabInput for each path and renames it to the loaded state, skipping the
 * path if that fails. Format-specific methods then read settings through a DataV66 object where
 * needed and parse the order with a matching reader. They either add the order to JobData in one
 * call, or first add a placeholder job and later update it with the parsed order. Most failures
 * are logged with Serilog and shown in a message box instead of reaching the caller.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using ImageFlowData66.Data;
using ImageFlowExpress6.JobCollectionData;
using ImageFlowExpress6.PrintJobs;
using ImageFlowExpress6.ProcessJobs;
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using IfCommonData.Minilabs;
using IfCommonData.Pdf;
using IfCommonData.PrintOrders;
using PdfSetupOutput;
using Serilog;
using TextFileReader;
using Serilog.Events;
using MessageBox = System.Windows.MessageBox;

namespace ImageFlowExpress6.Main;

public class JobProcessor
{
    /// <summary>
    /// With a count of one, only one AddHotFolder runs at a time, even when GetHotFolder calls on
    /// this instance overlap.
    /// </summary>
    private SemaphoreSlim hotfolderSemaphoreSlim = new(1, 1);
    private SemaphoreSlim semaphoreSlim = new(1, 1);

    /// <summary>
    /// Folders are handled one after another, each awaited, and all of them share the one DataV66
    /// object created here.
    /// </summary>
    public async Task GetHotFolder(MinilabInput sourceMinilab, IList<string> folderList)
    {
        IImageflowData imageflowData = new DataV66();

        foreach (var folder in folderList)
        {
            await GetHotFolderJobs(folder, sourceMinilab, imageflowData);
        }
    }

    /// <summary>
    /// Returns without doing anything when the rename to the loaded state fails; any exception from
    /// the inner method is logged and shown.
    /// </summary>
    private async Task GetHotFolderJobs(string sourceDirName, MinilabInput sourceMinilab,
        IImageflowData imageflowData)
    {
        MinilabInput minilabInput = GetMinilabInputRename(sourceDirName, sourceMinilab);
        if (minilabInput == null) return;

        try
        {
            await GetHotfolderJobs(minilabInput, imageflowData);
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "{error}", "Cannot access a database function");
            MessageBox.Show("Cannot access a database function", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    #region Hotfolder

    /// <summary>
    /// Settings are fetched before waiting on the semaphore, so only reading and queuing orders is
    /// serialized. A settings failure ends this folder without ever taking the semaphore.
    /// </summary>
    private async Task GetHotfolderJobs(MinilabInput minilabInput, IImageflowData imageflowData)
    {
        HotFolderSettings hotFolderSettings;
        try
        {
            hotFolderSettings = await imageflowData.GetHotFolderSettings(minilabInput.MinilabId);
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "{error}", "Cannot access a database function");
            MessageBox.Show("Cannot access a database function", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // Release sits in finally, so a failing read still frees the semaphore for the next
        // folder.
        await hotfolderSemaphoreSlim.WaitAsync();
        try
        {
            AddHotFolder(hotFolderSettings, minilabInput);
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "{error}", "Cannot submit and order");
            MessageBox.Show("Cannot submit and order", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            hotfolderSemaphoreSlim.Release();
        }
    }

    /// <summary>
    /// The reader returns a list of orders for the working path, and every entry, exactly as
    /// returned, is added to JobData as its own job.
    /// </summary>
    private void AddHotFolder(HotFolderSettings hotFolderSettings, MinilabInput minilabInput)
    {
        HotfolderSort hotfolderSort = default;
        hotfolderSort.SortMode = hotFolderSettings.SortMode;
        hotfolderSort.SortOrder = hotFolderSettings.SortOrder;

        HotFolderReader reader = new(hotfolderSort);

        IList<PrintOrder?> orders = reader.GetOrder(minilabInput.WorkingFilename);
        foreach (PrintOrder? order in orders)
        {
            JobData.JobDataInstance.Add2JobCollection(minilabInput, order);
        }
    }

    #endregion

    /// <summary>
    /// Unlike the other loops, a failed rename here returns from the whole method, so the remaining
    /// files in the list are not processed.
    /// </summary>
    public async Task GetHotFolderSize(MinilabInput sourceMinilab, IList<string> fileList)
    {
        ProcessHotFolderSize processHotFolderSize = new();
        foreach (string file in fileList)
        {
            MinilabInput minilabInput = GetMinilabInputRename(file, sourceMinilab);
            // The null return means the rename failed for this file.
            if (minilabInput == null) return;
            await processHotFolderSize.GetHotFolderSizeOrder(minilabInput);
        }
    }

    public async Task GetNoritsuHotFolder(MinilabInput sourceMinilab, IList<string> fileList)
    {
        foreach (var file in fileList)
        {
            await GetNoritsuHotFolderJobs(file, sourceMinilab);
        }
    }

    /// <summary>
    /// Any exception escaping the inner method is logged and shown; the file is skipped when the
    /// rename fails.
    /// </summary>
    private async Task GetNoritsuHotFolderJobs(string sourceDirName, MinilabInput sourceMinilab)
    {
        MinilabInput minilabInput = GetMinilabInputRename(sourceDirName, sourceMinilab);
        if (minilabInput == null) return;

        try
        {
           await GetNoritsuHotFolderJobs(minilabInput);
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "{error}", "Cannot access a database function");
            MessageBox.Show("Cannot access a database function", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// The job is added before the settings are read, so it stays in the collection even if later
    /// steps fail. A settings failure is only logged by the outer catch and leaves the job as
    /// added. A parse failure marks the job as an order error with a message.
    /// </summary>
    private async Task GetNoritsuHotFolderJobs(MinilabInput minilabInput)
    {
        PrintingJob job = JobData.JobDataInstance.Add2JobCollection(minilabInput);
        try
        {
            IImageflowData data = new DataV66();
            NoritsuHotFolderSettings hotFolderSettings = await data.GetNoritsuHotFolderSettingsAsync(minilabInput.MinilabId);

            // This input is a fresh copy per file, so the delete mode from the Noritsu settings
            // replaces the copied one for this file only.
            minilabInput.FileDeleteMode = hotFolderSettings.DeleteMode;

            NhfReader reader = new(hotFolderSettings.OrderNameMode);
            try
            {
                PrintOrder? order = reader.GetOrder(minilabInput.WorkingFilename, out _);
                JobData.JobDataInstance.Update2JobCollection(job.JobPrintingId, order);

            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "{error}", "Error");
                job.JobStatusSetting = JobStatus.OrderError;
                JobData.JobDataInstance.AddMessage2JobCollection(job, "Invalid order file");
            }

        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "{error}", "Error");
        }
    }


    /// <summary>
    /// A folder is taken only when both end.txt and condition.txt are present in it; a folder
    /// lacking either is left untouched in this pass.
    /// </summary>
    public async Task GetFujiC8(MinilabInput sourceMinilab, IList<string> fileList)
    {
        foreach (string file in fileList)
        {

            string[] endFile = Directory.GetFiles(file, "end.txt");
            string[] conditionFile = Directory.GetFiles(file, "condition.txt");

            if (endFile.Any() && conditionFile.Any())
            {
                await GetFujiC8Jobs(file, sourceMinilab);
            }
        }
    }

    private async Task GetFujiC8Jobs(string sourceDirName, MinilabInput sourceMinilab)
    {
        MinilabInput minilabInput = GetMinilabInputRename(sourceDirName, sourceMinilab);
        if (minilabInput == null) return;

        try
        {
            await GetFujiC8Jobs(minilabInput);
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "{error}", "fuji c8 error");
            MessageBox.Show("fuji c8 error");
        }
    }

    /// <summary>
    /// deleteOnSuccess only switches the mode to Success; when it is false, the delete mode copied
    /// from the source minilab stays.
    /// </summary>
    private async Task GetFujiC8Jobs(MinilabInput minilabInput)
    {
        IImageflowData data = new DataV66();
        var settings = await data.GetFujiC8ParseSettings(minilabInput.MinilabId);
        if (settings.deleteOnSuccess) { minilabInput.FileDeleteMode = DeleteMode.Success; }
        
        var printOrder = new C8Reader().GetOrder(minilabInput.WorkingFilename, 3, out _);
        // A null order becomes an exception so that the calling method logs it and shows the
        // error; nothing is added to JobData in that case.
        if (printOrder is null) throw new ArgumentException("Invalid order file");
        JobData.JobDataInstance.Add2JobCollection(minilabInput, printOrder);
    }

    /// <summary>
    /// Every top-level PDF in each listed folder is handled as its own input; subfolders are not
    /// searched.
    /// </summary>
    public async Task GetPdf(MinilabInput sourceMinilab, IList<string> fileList)
    {
        foreach (string file in fileList)
        {
            IEnumerable<string> pdfFiles = Directory.EnumerateFiles(file, "*.pdf", SearchOption.TopDirectoryOnly);
            foreach (string pdfFile in pdfFiles)
            {
                await GetPdfs(pdfFile, sourceMinilab);
            }
        }
    }

    /// <summary>
    /// Returns false only when the rename fails; it returns true even when processing threw and the
    /// error was shown.
    /// </summary>
    private async Task<bool> GetPdfs(string sourceDirName, MinilabInput sourceMinilab)
    {
        MinilabInput minilabInput = GetMinilabInputRename(sourceDirName, sourceMinilab);
        if (minilabInput == null) return false;

        try
        {
            await GetPdf(minilabInput);
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "{error}", "pdf data error");
            MessageBox.Show("pdf data error");
        }

        return true;
    }

    /// <summary>
    /// Each call gives a new path under IPSTEMP in the temp directory, named by a fresh GUID, so
    /// separate conversions never share a folder.
    /// </summary>
    private static string GetTempFolder() => Path.Combine(Path.GetTempPath(), "IPSTEMP", Guid.NewGuid().ToString());

    /// <summary>
    /// Checks for a folder, adds a placeholder job, loads the PDF settings, converts the PDF into a
    /// print order in a new temp folder, and then updates the job with an order built from it.
    /// </summary>
    private async Task GetPdf(MinilabInput minilabInput)
    {
        // An empty Folder throws before any job is added, so such input leaves nothing in the
        // collection.
        if (string.IsNullOrWhiteSpace(minilabInput.Folder))
            throw new Exception("Missing folder");

        // The job is added before the settings are loaded, so the early returns below leave it in
        // the collection as added, with no update.
        PrintingJob job = JobData.JobDataInstance.Add2JobCollection(minilabInput);

        IImageflowData data = new DataV66();
        PdfCommonSettings.IPdfSettings pdfSettings;

        try
        {
            pdfSettings = await data.GetPdfSettings(minilabInput.MinilabId);
        }
        catch (Exception e)
        {
            Log.Error(e, "{message}",  "pdf error: invalid output");
            MessageBox.Show("pdf error: invalid output");
            return;
        }

        minilabInput.FileDeleteMode = pdfSettings.Delete;

        string tempPath;
        try
        {
            tempPath = GetTempFolder();
            Directory.CreateDirectory(tempPath);
        }
        catch (Exception e)
        {
            Log.Error(e, "{message}",  "pdf error: cannot create folder");
            MessageBox.Show("pdf error: cannot create folder");
            return;
        }

        PdfManage pdfManage = new(pdfSettings.Dpi, pdfSettings.Cm, pdfSettings.Crop);
        // Progress is shown on the job; for example, the second of five steps sets "Preparing
        // 2/5".
        pdfManage.PdfProgress += (_, eventArgs) =>
        {
            job.Message = $"Preparing {eventArgs.count}/{eventArgs.totals}";
        };

        PdfPrintOrder printOrder = pdfManage.GetPrintOrder(minilabInput.WorkingFilename, tempPath);

        // Path.GetFileName keeps only the last segment of the original Filename, so in\a.pdf names
        // the order a.pdf.
        PrintOrder order = new(Path.GetFileName(minilabInput.Filename));
        // counter is pre-incremented, so print job numbers start at 1: the first PDF job is number
        // 1 and the third is number 3.
        int counter = 0;
        foreach (PdfPrintJob printJob in printOrder.PdfPrintJobs)
        {
            PrintJob p = new(++counter, printJob.ImageFilename, printJob.Quantity, printJob.WidthIn,
                printJob.LengthIn);
            order.PrintJobs.Add(p);
        }

        // Only cancellation is caught here; other exceptions from the update reach GetPdfs, which
        // logs and shows them.
        try
        {
            JobData.JobDataInstance.Update2JobCollection(job.JobPrintingId, order);
        }
        catch (OperationCanceledException e)
        {
            Log.Logger.Error(e, "{error}",  "pdf error: invalid data");
            MessageBox.Show("pdf error: invalid data");
        }
    }

    /// <summary>
    /// The method is synchronous, and each file starts a background task that is not awaited, so
    /// the method can return before any file is processed and files may run in parallel.
    /// </summary>
    public void GetNoritsu(MinilabInput sourceMinilab, IList<string> fileList)
    {
        foreach (var file in fileList)
        {
            GetNoritsuJobs(file, sourceMinilab);
        }
    }

    private void GetNoritsuJobs(string sourceDirName, MinilabInput sourceMinilab)
    {
        MinilabInput minilabInput = GetMinilabInputRename(sourceDirName, sourceMinilab);
        if (minilabInput == null) return;

        // Nothing observes this task, so every exception has to be caught inside it; otherwise the
        // failure would go unreported.
        Task.Run(() =>
        {
            try
            {
                ProcessNoritsuJobs(minilabInput);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "{error}", "Cannot access a database function");
                MessageBox.Show("Cannot access a database function", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });
    }

    /// <summary>
    /// Adds a placeholder job, reads the order with NoritsuMrkReader, and updates the job only when
    /// the order has at least one print job.
    /// </summary>
    private void ProcessNoritsuJobs(MinilabInput minilabInput)
    {
        PrintingJob job = JobData.JobDataInstance.Add2JobCollection(minilabInput);

        NoritsuMrkReader reader = new();
        PrintOrder? order = reader.GetOrder(minilabInput.WorkingFilename, out _);
        // A missing or unreadable order file ends the job as an order error.
        if (order == null)
        {
            job.JobStatusSetting = JobStatus.OrderError;
            JobData.JobDataInstance.AddMessage2JobCollection(job, "Invalid order file");
            return;
        }

        // An order with no print jobs is not stored; the job keeps its added state and gets a
        // "Missing orders" message.
        if (order.PrintJobs.Any())
        {
            // The minilab name comes from the input, which overwrites whatever the reader set.
            order.MinilabName = minilabInput.MinilabName;
            JobData.JobDataInstance.Update2JobCollection(job.JobPrintingId, order);
        }
        else
        {
            JobData.JobDataInstance.AddMessage2JobCollection(job, "Missing orders");
        }
    }

    /// <summary>
    /// Only folders that contain at least one XML file are processed, one after another.
    /// </summary>
    public async Task GetXml(MinilabInput sourceMinilab, IList<string> fileList)
    {
        foreach (string file in fileList)
        {
            // A listed path that is not an existing directory ends the whole scan, so any paths
            // after it in the list are skipped.
            if (!Directory.Exists(file)) return;
            string[] xmlFiles = Directory.GetFiles(file, "*.xml");
            if (xmlFiles.Any())
            {
                await GetXmlJobs(sourceMinilab, file);
            }
        }
    }

    /// <summary>
    /// After renaming, the XML check is repeated on the working path, and the method returns
    /// quietly if no XML file is found there.
    /// </summary>
    private async Task GetXmlJobs(MinilabInput sourceMinilab, string sourceDirName)
    {
        MinilabInput minilabInput = GetMinilabInputRename(sourceDirName, sourceMinilab);
        if (minilabInput == null) return;

        var xmlFile = Directory.GetFiles(minilabInput.WorkingFilename, "*.xml").FirstOrDefault();

        if (xmlFile == null) return;
        // Processing runs on a thread-pool thread but is awaited, so folders are still handled one
        // at a time.
        await Task.Run(() =>
        {
            try
            {
                ProcessXmlJobs(minilabInput);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "{error}", ex.Message);
                MessageBox.Show("xml error: invalid xml document");
            }
        });
    }

    /// <summary>
    /// The placeholder job is added before parsing; if the reader throws, the job stays as added
    /// and the exception reaches the catch in GetXmlJobs.
    /// </summary>
    private void ProcessXmlJobs(MinilabInput minilabInput)
    {
        PrintingJob job = JobData.JobDataInstance.Add2JobCollection(minilabInput);
        ImageflowReader reader = new();
        PrintOrder order = reader.GetOrder(minilabInput.WorkingFilename);
        JobData.JobDataInstance.Update2JobCollection(job.JobPrintingId, order);
    }

    /// <summary>
    /// Builds a separate MinilabInput for each path so that per-file changes such as FileDeleteMode
    /// leave the shared source untouched. Filename and WorkingFilename both start as the given path
    /// before RenameLoaded marks it as Loaded. On a rename failure it logs, shows the error and
    /// returns null, and every caller treats null as a skip.
    /// </summary>
    private static MinilabInput GetMinilabInputRename(string sourceDirName, MinilabInput sourceMinilab)
    {
        MinilabInput minilabInput = new(sourceMinilab.Folder, sourceMinilab.MinilabId, sourceMinilab.MinilabName,
            sourceMinilab.MinilabType)
        {
            FileDeleteMode = sourceMinilab.FileDeleteMode,
            Filename = sourceDirName,
            WorkingFilename = sourceDirName
        };

        try
        {
            RenameHelper.RenameLoaded(minilabInput, JobStatus.Loaded);
        }
        catch (Exception e)
        {
            Log.Error(e, "{message}", "Cannot rename work file");
            MessageBox.Show(e.Message, "Cannot rename work file");
            return null;
        }

        return minilabInput;
    }
}

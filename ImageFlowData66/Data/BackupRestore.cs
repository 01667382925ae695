/*
 * Copies configuration tables between two ImageFlowContext databases, one opened on a named file
 * and one built with a null path, and returns UpgradeReport entries that pair a text with a
 * success flag. Each public entry point opens both contexts and runs SaveModels to upsert minilab
 * models. Only if that save succeeds does it run Copy, which handles inputs, outputs, printers,
 * Sld3000 pages, channel lookups and settings in that order on one shared target context. Inputs,
 * outputs and channel lookups in the target are deleted and rebuilt from the source. Models,
 * printers, pages and settings are upserted by key, so target rows missing from the source
 * survive.
 */
using IfCommonData.Upgrade;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data;

public class BackupRestore
{
    public Dictionary<string, string> SettingsDictionary = new Dictionary<string, string>();

    /// <summary>
    /// Restore sql lite.
    /// </summary>
    /// <param name="sourceDatafile">source</param>
    /// <returns>Upgrade report</returns>
    public async Task<IList<UpgradeReport>> Restore(string sourceDatafile)
    {
        // Here the file named by sourceDatafile is the source and the null-path context is the
        // target, the reverse of the single-argument Backup; both contexts are disposed
        // asynchronously when the method returns.
        await using var imageFlowContextSource = new ImageFlowContext(sourceDatafile);
        await using var imageFlowContextTarget = new ImageFlowContext(null);
        // Models go first, and a failed model save skips Copy entirely, so the caller receives a
        // single "Restore Failed" report and nothing else is copied.
        if (await SaveModels(imageFlowContextTarget, imageFlowContextSource) == false)
            return new List<UpgradeReport>() { new UpgradeReport("Restore Failed",false) };

        return await Copy(imageFlowContextTarget, imageFlowContextSource);
    }

    public async Task<IList<UpgradeReport>> Backup(string destDatafile)
    {
        await using var imageFlowContextSource = new ImageFlowContext(null);
        await using var imageFlowContextTarget = new ImageFlowContext(destDatafile);
        // Only this overload calls EnsureCreatedAsync on its target; Restore and the two-file
        // Backup write into their target without it.
        await imageFlowContextTarget.Database.EnsureCreatedAsync();

        if (await SaveModels(imageFlowContextTarget, imageFlowContextSource) == false)
            return new List<UpgradeReport>() { new UpgradeReport("Backup Failed", false) };

        return await Copy(imageFlowContextTarget, imageFlowContextSource);
    }

    public async Task<IList<UpgradeReport>> Backup(string sourceFile, string destDatafile)
    {
        // Neither side is the null-path context here: data moves from one named file to another.
        await using var imageFlowContextSource = new ImageFlowContext(sourceFile);
        await using var imageFlowContextTarget = new ImageFlowContext(destDatafile);
        if (await SaveModels(imageFlowContextTarget, imageFlowContextSource) == false)
            return new List<UpgradeReport>() { new UpgradeReport("Backup Failed", false) };

        return await Copy(imageFlowContextTarget, imageFlowContextSource);
    }


    /// <summary>
    /// Upserts every source minilab model by Id and saves once, so either all of them are written
    /// or, on any exception, false is returned and the exception is discarded. Because this runs
    /// before Copy, rows with these Ids are in the target before inputs and outputs carrying a
    /// MinilabModelId are copied.
    /// </summary>
    private async Task<bool> SaveModels(ImageFlowContext imageFlowContextTarget,
        ImageFlowContext imageFlowContextSource)
    {
        foreach (var minilabModel in imageFlowContextSource.MinilabModels)
        {
            var targetMinilabModel =
                await imageFlowContextTarget.MinilabModels.FirstOrDefaultAsync(p => p.Id == minilabModel.Id);
            if (targetMinilabModel == null)
            {
                // A model missing from the target is created with the source Id, so MinilabModelId
                // values copied later match it.
                targetMinilabModel = new MinilabModel();
                targetMinilabModel.Id = minilabModel.Id;
                imageFlowContextTarget.MinilabModels.Add(targetMinilabModel);
            }

            targetMinilabModel.Name = minilabModel.Name;
            targetMinilabModel.Type = minilabModel.Type;
            targetMinilabModel.FolderFilter = minilabModel.FolderFilter;
            targetMinilabModel.Mode = minilabModel.Mode;
        }

        try
        {
            await imageFlowContextTarget.SaveChangesAsync();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private async Task<IList<UpgradeReport>> Copy(ImageFlowContext imageFlowContextTarget,
        ImageFlowContext imageFlowContextSource)
    {
        // The list is built from every step's results. Inputs and outputs add one report per row
        // and the other four steps add one each. With 3 inputs and 2 outputs that gives 3 + 2 + 4
        // = 9 reports. A failed delete in either of the first two steps replaces that step's
        // per-row reports with one error report.
        var upgradeReports = new List<UpgradeReport>();

        // The steps run in this fixed order. A step that reports failure does not stop the steps
        // after it.
        upgradeReports.AddRange(await UpgradeInputs(imageFlowContextTarget, imageFlowContextSource));
        upgradeReports.AddRange(await UpgradeOutputs(imageFlowContextTarget, imageFlowContextSource));
        upgradeReports.Add(await UpgradePrinters(imageFlowContextTarget, imageFlowContextSource));
        upgradeReports.Add(await UpgradeSld3000Pages(imageFlowContextTarget, imageFlowContextSource));
        upgradeReports.Add(await UpgradeChannels(imageFlowContextTarget, imageFlowContextSource));
        upgradeReports.Add(await UpgradeSettings(imageFlowContextTarget, imageFlowContextSource));

        return upgradeReports;
    }

    private async Task<IList<UpgradeReport>> UpgradeInputs(
        ImageFlowContext targetContext,
        ImageFlowContext imageFlowSourceContext)
    {
        IList<UpgradeReport> upgradeReports = new List<UpgradeReport>();
        // All existing target inputs are removed and saved before any copy, so the target's inputs
        // are replaced rather than merged. If this delete fails, its exception message becomes the
        // only report and no input is copied.
        var inputs = await targetContext.Inputs.ToListAsync();
        targetContext.Inputs.RemoveRange(inputs);
        try
        {
            await targetContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            upgradeReports.Add(new UpgradeReport(e.Message, false));
            return upgradeReports;
        }


        // Each input is saved on its own, so a failure yields a false report for that input only,
        // and the loop goes on. Its failed rows are dropped from tracking, so later saves on this
        // context do not retry them.
        foreach (var input in imageFlowSourceContext.Inputs)
        {
            var newInput = new Input();
            await targetContext.Inputs.AddAsync(newInput);
            // Keeping the source Id lets the child rows, which are matched by InputId, line up
            // with this input.
            newInput.Id = input.Id;
            newInput.Name = input.Name;
            newInput.ArchiveFolder = input.ArchiveFolder;
            newInput.ArchiveMode = input.ArchiveMode;
            newInput.Folder = input.Folder;
            newInput.IsEnabled = input.IsEnabled;
            newInput.MinilabModelId = input.MinilabModelId;
            newInput.Options = input.Options;
            newInput.PrintCount = input.PrintCount;
            // At most one child row is copied per input, checked in the order FujiC8Input,
            // NHotFolder, HotFolder, HotFolderSize, Pdf. For example, an input with both a
            // HotFolder and a Pdf row in the source gets only its HotFolder copied, and an input
            // with none gets no child row.
            var fujiC8Input =
                await imageFlowSourceContext.FujiC8Inputs.FirstOrDefaultAsync(p => p.InputId == input.Id);
            if (fujiC8Input != null)
            {
                await UpgradeFujiC8(targetContext, fujiC8Input);
            }
            else
            {
                var nHotFolder =
                    await imageFlowSourceContext.NHotFolders.FirstOrDefaultAsync(p => p.InputId == input.Id);
                if (nHotFolder != null)
                {
                    await UpgradeNhf(targetContext, nHotFolder);
                }
                else
                {
                    var hotFolder =
                        await imageFlowSourceContext.HotFolders.FirstOrDefaultAsync(p => p.InputId == input.Id);
                    if (hotFolder != null)
                    {
                        await UpgradeHotfolder(targetContext, hotFolder);
                    }
                    else
                    {
                        var hotFolderSize =
                            await imageFlowSourceContext.HotFolderSizes.FirstOrDefaultAsync(p =>
                                p.InputId == input.Id);
                        if (hotFolderSize != null)
                        {
                            await UpgradeHotfolderSize(targetContext, hotFolderSize);
                        }
                        else
                        {
                            var pdf = await imageFlowSourceContext.Pdfs.FirstOrDefaultAsync(p => p.InputId == input.Id);
                            if (pdf != null)
                            {
                                await UpgradePdf(targetContext, pdf);
                            }
                        }
                    }
                }
            }

            // This save writes the new input together with whichever child row was upserted above,
            // so the two succeed or fail together under one report.
            try
            {
                await targetContext.SaveChangesAsync();
                upgradeReports.Add(new UpgradeReport("Input: " + input.Name, true));
            }
            catch (Exception)
            {
                targetContext.ChangeTracker.Clear();
                upgradeReports.Add(new UpgradeReport("Input: " + input.Name, false));
            }
        }

        return upgradeReports;
    }

    /// <summary>
    /// Upserts the target FujiC8Input matched by InputId and copies only OrderHeader onto it.
    /// Nothing is saved here; the per-input save in UpgradeInputs writes it. A null argument
    /// returns without any change.
    /// </summary>
    private async Task UpgradeFujiC8(ImageFlowContext context, FujiC8Input fujiC8Input)
    {
        if (fujiC8Input == null) return;
        var newFujiC8Input = await context.FujiC8Inputs.FirstOrDefaultAsync(p => p.InputId == fujiC8Input.InputId);
        if (newFujiC8Input == null)
        {
            newFujiC8Input = new FujiC8Input();
            newFujiC8Input.InputId = fujiC8Input.InputId;
            context.FujiC8Inputs.Add(newFujiC8Input);
        }

        newFujiC8Input.OrderHeader = fujiC8Input.OrderHeader;
    }

    /// <summary>
    /// Same upsert by InputId for NHotFolder, copying only BackprintMode and leaving the save to
    /// the caller.
    /// </summary>
    private async Task UpgradeNhf(ImageFlowContext context, NHotFolder nHotFolder)
    {
        if (nHotFolder == null) return;
        var newNhf = await context.NHotFolders.FirstOrDefaultAsync(p => p.InputId == nHotFolder.InputId);
        if (newNhf == null)
        {
            newNhf = new NHotFolder();
            newNhf.InputId = nHotFolder.InputId;
            context.NHotFolders.Add(newNhf);
        }

        newNhf.BackprintMode = nHotFolder.BackprintMode;
    }

    /// <summary>
    /// Same upsert by InputId for HotFolder, copying sort mode, sort order and wait time; the
    /// caller saves it.
    /// </summary>
    private async Task UpgradeHotfolder(ImageFlowContext context, HotFolder hotFolder)
    {
        if (hotFolder == null) return;
        var newHotFolder = await context.HotFolders.FirstOrDefaultAsync(p => p.InputId == hotFolder.InputId);
        if (newHotFolder == null)
        {
            newHotFolder = new HotFolder();
            newHotFolder.InputId = hotFolder.InputId;
            context.HotFolders.Add(newHotFolder);
        }

        newHotFolder.SortMode = hotFolder.SortMode;
        newHotFolder.SortOrder = hotFolder.SortOrder;
        newHotFolder.WaitTime = hotFolder.WaitTime;
    }

    /// <summary>
    /// Same as the HotFolder upsert, but for HotFolderSize rows, with Mode copied as well.
    /// </summary>
    private async Task UpgradeHotfolderSize(ImageFlowContext context, HotFolderSize hotFolder)
    {
        if (hotFolder == null) return;
        var newHotFolder = await context.HotFolderSizes.FirstOrDefaultAsync(p => p.InputId == hotFolder.InputId);
        if (newHotFolder == null)
        {
            newHotFolder = new HotFolderSize();
            newHotFolder.InputId = hotFolder.InputId;
            context.HotFolderSizes.Add(newHotFolder);
        }

        newHotFolder.SortMode = hotFolder.SortMode;
        newHotFolder.SortOrder = hotFolder.SortOrder;
        newHotFolder.WaitTime = hotFolder.WaitTime;
        newHotFolder.Mode = hotFolder.Mode;
    }

    /// <summary>
    /// Same upsert by InputId for Pdf, copying Cm, Crop, Dpi and Profile; the caller saves it.
    /// </summary>
    private async Task UpgradePdf(ImageFlowContext context, Pdf pdf)
    {
        if (pdf == null) return;
        var newPdf = await context.Pdfs.FirstOrDefaultAsync(p => p.InputId == pdf.InputId);
        if (newPdf == null)
        {
            newPdf = new Pdf();
            newPdf.InputId = pdf.InputId;
            context.Pdfs.Add(newPdf);
        }

        newPdf.Cm = pdf.Cm;
        newPdf.Crop = pdf.Crop;
        newPdf.Dpi = pdf.Dpi;
        newPdf.Profile = pdf.Profile;
    }

    private async Task<IList<UpgradeReport>> UpgradeOutputs(
        ImageFlowContext targetContext,
        ImageFlowContext imageFlowSourceContext)
    {
        IList<UpgradeReport> upgradeReports = new List<UpgradeReport>();

        // This is the same replace-then-copy pattern as inputs. Every target output is deleted and
        // saved first, and if that fails only the exception message is reported.
        var outputs = await targetContext.Outputs
            .ToListAsync();
        targetContext.Outputs.RemoveRange(outputs);
        try
        {
            await targetContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            upgradeReports.Add(new UpgradeReport(e.Message, false));
            return upgradeReports;
        }

        foreach (var output in imageFlowSourceContext.Outputs)
        {
            var newOutput = new Output();
            await targetContext.Outputs.AddAsync(newOutput);
            newOutput.Name = output.Name;
            newOutput.Folder = output.Folder;
            newOutput.Id = output.Id;
            newOutput.IsEnabled = output.IsEnabled;
            newOutput.MinilabModelId = output.MinilabModelId;
            newOutput.Options = output.Options;
            newOutput.PcName = output.PcName;
            newOutput.PrintCount = output.PrintCount;
            newOutput.ReversePrint = output.ReversePrint;
            // The lookup uses newOutput.Id, which has just been set to the source output's Id. An
            // output gets either its order controller or its WinPrinter copied, never both, and
            // the order controller is checked first.
            var orderController =
                await imageFlowSourceContext.OrderControllers.FirstOrDefaultAsync(p => p.OutputId == newOutput.Id);
            if (orderController != null)
            {
                await UpgradeOrderController(targetContext, orderController);
            }
            else
            {
                // Include loads the WinPrinterPages with the printer, because
                // UpgradeWinPrinterPage reads the pages from that navigation instead of querying
                // for them.
                var winPrinter =
                    await imageFlowSourceContext.WinPrinters
                        .Include(p => p.WinPrinterPages)
                        .FirstOrDefaultAsync(p => p.OutputId == newOutput.Id);
                if (winPrinter != null)
                {
                    // The printer is upserted before its pages, so both are tracked when the
                    // single save below runs.
                    await UpgradeWinPrinter(targetContext, winPrinter);
                    await UpgradeWinPrinterPage(targetContext, winPrinter);
                }
            }

            try
            {
                // One save per output covers the output and its order controller, or its
                // WinPrinter and pages, so they are reported together.
                await targetContext.SaveChangesAsync();
                upgradeReports.Add(new UpgradeReport("Output: " + output.Name, true));
            }
            catch (Exception)
            {
                // Clearing the tracker drops the failed output and its related rows, so later
                // saves on this shared context do not retry them. Outputs saved earlier stay in
                // the database.
                targetContext.ChangeTracker.Clear();
                upgradeReports.Add(new UpgradeReport("Output: " + output.Name, false));
            }
        }

        return upgradeReports;
    }

    /// <summary>
    /// Upgrade printers.
    /// </summary>
    /// <param name="targetContext">Destination database</param>
    /// <param name="imageFlowSourceContext">Source database</param>
    /// <returns>Upgrade report</returns>
    private async Task<UpgradeReport> UpgradePrinters(
        ImageFlowContext targetContext,
        ImageFlowContext imageFlowSourceContext)
    {
        // Source printers are loaded into a list before the loop. Target printers are not deleted,
        // so each is upserted by Id and printers found only in the target are kept.
        var printers = await imageFlowSourceContext.Printers.ToListAsync();
        foreach (var printer in printers)
        {
            var newPrinter = await targetContext.Printers.FirstOrDefaultAsync(p => p.Id == printer.Id);
            if (newPrinter == null)
            {
                newPrinter = new Printer();
                newPrinter.Id = printer.Id;
                await targetContext.Printers.AddAsync(newPrinter);
            }
                
            newPrinter.OutputId = printer.OutputId;
            newPrinter.PrinterName = printer.PrinterName;
            newPrinter.PrinterModel = printer.PrinterModel;
            // Each printer is saved on its own. The first exception ends the step with a false
            // "Printers" report and skips the remaining printers, while those already saved stay
            // written.
            try
            {
                await targetContext.SaveChangesAsync();
            }
            catch (Exception)
            {
                return new UpgradeReport("Printers", false);
            }
        }

        return new UpgradeReport("Printers", true);
    }

    /// <summary>
    /// Upgrade Sld3000 pages.
    /// </summary>
    /// <param name="targetContext">Destination database</param>
    /// <param name="imageFlowSourceContext">Source database</param>
    /// <returns>Upgrade report</returns>
    private async Task<UpgradeReport> UpgradeSld3000Pages(
        ImageFlowContext targetContext,
        ImageFlowContext imageFlowSourceContext)
    {
        // Pages are upserted by Id in the loop and saved once afterwards, so this step yields
        // exactly one report.
        var sld3000Pages = await imageFlowSourceContext.Sld3000Pages.ToListAsync();
        foreach (var sld3000Page in sld3000Pages)
        {
            var newSld3000Page = await targetContext.Sld3000Pages.FirstOrDefaultAsync(p => p.Id == sld3000Page.Id);
            if (newSld3000Page == null)
            {
                newSld3000Page = new Sld3000Page();
                newSld3000Page.Id = sld3000Page.Id;
                await targetContext.Sld3000Pages.AddAsync(newSld3000Page);
            }
            newSld3000Page.LengthIn = sld3000Page.LengthIn;
            newSld3000Page.Name = sld3000Page.Name;
            // PrinterId is copied as is; the printers step has already run, so printers with these
            // Ids have been upserted.
            newSld3000Page.PrinterId = sld3000Page.PrinterId;
            newSld3000Page.WidthIn = sld3000Page.WidthIn;
            newSld3000Page.PageNumber = sld3000Page.PageNumber;
        }

        try
        {
            await targetContext.SaveChangesAsync();
        }
        catch (Exception)
        {
            return new UpgradeReport("Sld3000Pages", false);
        }

        return new UpgradeReport("Sld3000Pages", true);
    }

    /// <summary>
    /// Upserts the target order controller matched by OutputId and copies its settings. Nothing is
    /// saved here; the per-output save in UpgradeOutputs writes it. A null argument returns without
    /// any change.
    /// </summary>
    private async Task UpgradeOrderController(ImageFlowContext targetContext, OrderController orderController)
    {
        if (orderController == null) return;
        var targetOrderController =
            await targetContext.OrderControllers.FirstOrDefaultAsync(p => p.OutputId == orderController.OutputId);
        if (targetOrderController == null)
        {
            targetOrderController = new OrderController();
            // The new controller is tracked first and gets its OutputId right after, before the
            // caller saves.
            await targetContext.OrderControllers.AddAsync(targetOrderController);
            targetOrderController.OutputId = orderController.OutputId;
        }

        targetOrderController.Delay = orderController.Delay;
        targetOrderController.FilenameMode = orderController.FilenameMode;
        targetOrderController.IdPreset = orderController.IdPreset;
        targetOrderController.OrderIdMode = orderController.OrderIdMode;
        targetOrderController.Monitor = orderController.Monitor;
        targetOrderController.HasUpper = orderController.HasUpper;
    }

    /// <summary>
    /// This upsert is keyed on OutputId, which is also the WinPrinter's key, so the copied pages'
    /// WinPrinterId finds it. It is saved by the caller.
    /// </summary>
    private async Task UpgradeWinPrinter(ImageFlowContext targetContext, WinPrinter winPrinter)
    {
        var newWinprinter = await targetContext.WinPrinters.FirstOrDefaultAsync(p => p.OutputId == winPrinter.OutputId);
        if (newWinprinter == null)
        {
            newWinprinter = new WinPrinter();
            // A newly added WinPrinter gets no key until the OutputId assignment below gives it
            // one.
            await targetContext.WinPrinters.AddAsync(newWinprinter);
        }

        // For a printer found by the query this value is unchanged, because it was matched on
        // OutputId.
        newWinprinter.OutputId = winPrinter.OutputId;
        newWinprinter.PrinterName = winPrinter.PrinterName;
        newWinprinter.OrderPrintType = winPrinter.OrderPrintType;
        newWinprinter.PrintMode = winPrinter.PrintMode;
    }

    /// <summary>
    /// The pages are matched on Id and all fields are copied. They are saved by the
    /// caller's per-output SaveChanges.
    /// </summary>
    private async Task UpgradeWinPrinterPage(ImageFlowContext targetContext, WinPrinter winPrinter)
    {
        // These are the pages loaded through Include in UpgradeOutputs.
        var winPrinterPages = winPrinter.WinPrinterPages;
        foreach (var winPrinterPage in winPrinterPages)
        {
            var newPage = await targetContext.WinPrinterPages.FirstOrDefaultAsync(p => p.Id == winPrinterPage.Id);
            if (newPage == null)
            {
                newPage = new WinPrinterPage();
                await targetContext.WinPrinterPages.AddAsync(newPage);
                newPage.Id = winPrinterPage.Id;
            }

            newPage.WinPrinterId = winPrinterPage.WinPrinterId;
            newPage.Borderless = winPrinterPage.Borderless;
            newPage.Description = winPrinterPage.Description;
            newPage.DevModeBytes = winPrinterPage.DevModeBytes;
            newPage.Dpi = winPrinterPage.Dpi;
            newPage.Duplex = winPrinterPage.Duplex;
            newPage.Height96 = winPrinterPage.Height96;
            newPage.ImageHeightIn = winPrinterPage.ImageHeightIn;
            newPage.ImageWidthIn = winPrinterPage.ImageWidthIn;
            newPage.Name = winPrinterPage.Name;
            newPage.PageNumber = winPrinterPage.PageNumber;
            newPage.Schema = winPrinterPage.Schema;
            newPage.RealHeight96 = winPrinterPage.RealHeight96;
            newPage.RealWidth96 = winPrinterPage.RealWidth96;
            newPage.Width96 = winPrinterPage.Width96;
        }
    }

    private async Task<UpgradeReport> UpgradeChannels(
        ImageFlowContext targetContext,
        ImageFlowContext imageFlowSourceContext)
    {
        // All target channel lookups are deleted and saved first. If that fails, the single report
        // carries the exception message rather than "Matching".
        var channelLookups = await targetContext.ChannelLookups.ToListAsync();
        targetContext.ChannelLookups.RemoveRange(channelLookups);
        try
        {
            await targetContext.SaveChangesAsync();
        }
        catch (Exception exception)
        {
            return new UpgradeReport(exception.Message, false);
        }

        foreach (var sourceLookup in imageFlowSourceContext.ChannelLookups)
        {
            // After the delete, a match can only be an Id already written earlier in this loop.
            // SingleOrDefaultAsync throws if more than one row shares the Id.
            var channelLookup = await targetContext.ChannelLookups.SingleOrDefaultAsync(p => p.Id == sourceLookup.Id);
            if (channelLookup == null)
            {
                channelLookup = new ChannelLookup();
                await targetContext.ChannelLookups.AddAsync(channelLookup);
                channelLookup.Id = sourceLookup.Id;
            }

            channelLookup.OutputId = sourceLookup.OutputId;
            channelLookup.BorderIn = sourceLookup.BorderIn;
            channelLookup.BorderOut = sourceLookup.BorderOut;
            channelLookup.ChannelIn = sourceLookup.ChannelIn;
            channelLookup.ChannelOut = sourceLookup.ChannelOut;
            channelLookup.InputId = sourceLookup.InputId;
            channelLookup.LengthIn = sourceLookup.LengthIn;
            channelLookup.LengthOut = sourceLookup.LengthOut;
            channelLookup.WidthIn = sourceLookup.WidthIn;
            channelLookup.WidthOut = sourceLookup.WidthOut;
            channelLookup.SurfaceIn = sourceLookup.SurfaceIn;
            channelLookup.SurfaceOut = sourceLookup.SurfaceOut;
            channelLookup.PrinterName = sourceLookup.PrinterName;
            
            // Each lookup is saved on its own. The first exception ends the step with a false
            // "Matching" report, and lookups saved before it remain.
            try
            {
                await targetContext.SaveChangesAsync();
            }
            catch (Exception)
            {
                return new UpgradeReport("Matching", false);
            }
        }

        return new UpgradeReport("Matching", true);
    }

    /// <summary>
    /// Settings are upserted by Id and never deleted, so settings found only in the target are
    /// kept. One save after the loop decides the single "Settings" report.
    /// </summary>
    private async Task<UpgradeReport> UpgradeSettings(ImageFlowContext context, ImageFlowContext imageFlowSourceContext)
    {
        foreach (var setting in imageFlowSourceContext.Settings)
        {
            var targetSetting = await context.Settings.SingleOrDefaultAsync(p => p.Id == setting.Id);
            if (targetSetting == null)
            {
                targetSetting = new Setting();
                targetSetting.Id = setting.Id;
                await context.Settings.AddAsync(targetSetting);
            }

            // Only Value and Setting1 are copied; the Id was set when the row was created.
            targetSetting.Value = setting.Value;
            targetSetting.Setting1 = setting.Setting1;
        }

        try
        {
            await context.SaveChangesAsync();
            return new UpgradeReport("Settings", true);
        }
        catch (Exception)
        {
            return new UpgradeReport("Settings", false);
        }
    }
}

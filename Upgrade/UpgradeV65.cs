/*
 * Copies configuration data from a version-65 database into a version-66 database through two
 * Entity Framework Core contexts and returns a success or failure report for each section. Both
 * public entry points build the contexts and pass them to UpgradeContexts, which runs the section
 * steps in a fixed order: minilab models, inputs, outputs, printers, channel lookups, settings.
 * Inputs, outputs and channel lookups are first deleted from the target and then rebuilt from the
 * source. Models, printers, settings and the per-kind detail rows are matched by key and then
 * updated or inserted. Each input and output is saved on its own, so one failing row produces a
 * failed report without stopping the rows after it.
 */
using ImageFlowData65.Data;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Input = ImageFlowData66.Data.Input;
using MinilabModel = ImageFlowData66.Data.MinilabModel;
using NHotFolder = ImageFlowData66.Data.NHotFolder;
using OrderController = ImageFlowData65.Data.OrderController;
using Output = ImageFlowData66.Data.Output;
using Pdf = ImageFlowData66.Data.Pdf;
using Printer = ImageFlowData66.Data.Printer;
using WinPrinter = ImageFlowData66.Data.WinPrinter;
using WinPrinterPage = ImageFlowData66.Data.WinPrinterPage;

namespace Upgrade;

/// <summary>
/// Has no fields, so every call works only on the contexts it creates itself and calls can't affect
/// each other through shared state.
/// </summary>
public class UpgradeV65
{
    /// <summary>
    /// EnsureCreatedAsync builds the schema only when the database does not exist yet, so an
    /// existing target keeps its rows; this is why later steps either clear a table first or update
    /// by key. Both contexts are disposed by await using when the method returns, and the full
    /// report list is returned, failures included.
    /// </summary>
    public async Task<IList<IfCommonData.Upgrade.UpgradeReport>> UpgradeV65File(string sourceFile, string targetFile)
    {
        await using var targetContext = new ImageFlowData66.Data.ImageFlowContext(targetFile);
        await targetContext.Database.EnsureCreatedAsync();

        await using var sourceContext = new ImageFlowData65.Data.ImageFlowContext(sourceFile);

        return await UpgradeContexts(targetContext, sourceContext);
    }

    /// <summary>
    /// Returns the path of the temporary database when every report succeeded, otherwise null; the
    /// temporary file is not deleted here, even when null is returned.
    /// </summary>
    public async Task<string?> UpgradeV65File(string sourceFile)
    {
        // GetTempFileName creates an empty file and returns its path, and the target context opens
        // that path. The file exists, so the context does not build the schema; it is built here.
        var targetFile = Path.GetTempFileName();

        var targetContext = new ImageFlowData66.Data.ImageFlowContext(targetFile);
        await targetContext.Database.EnsureCreatedAsync();
        var sourceContext = new ImageFlowData65.Data.ImageFlowContext(sourceFile);
        var reports = await UpgradeContexts(targetContext, sourceContext);

        // Both contexts are disposed before the path is returned, so the caller gets a file that
        // these contexts no longer hold open.
        await sourceContext.DisposeAsync();
        await targetContext.DisposeAsync();
            

        // For example, the reports [Minilabmodels true, Input: A false] make All return false, so
        // the result is null.
        return reports.All(p => p.Success) ? targetFile : null;
    }
        
    /// <summary>
    /// The source context is only read. The target context is shared by every step, so entities
    /// that one step tracks but does not save are written by the next SaveChangesAsync call,
    /// whichever step makes it.
    /// </summary>
    private async Task<IList<IfCommonData.Upgrade.UpgradeReport>> UpgradeContexts(ImageFlowData66.Data.ImageFlowContext imageFlowContextTarget, ImageFlowData65.Data.ImageFlowContext imageFlowContextSource)
    {
        var upgradeReports = new List<IfCommonData.Upgrade.UpgradeReport>();
        // Models first, so inputs and outputs find the models they refer to.
        upgradeReports.AddRange(await UpgradeMinilabModels(imageFlowContextTarget, imageFlowContextSource));
        upgradeReports.AddRange(await UpgradeInputs(imageFlowContextTarget, imageFlowContextSource));
        upgradeReports.AddRange(await UpgradeOutputs(imageFlowContextTarget, imageFlowContextSource));
        // Printers and channel lookups each give one report for the whole table, while models,
        // inputs and outputs can give several.
        upgradeReports.Add(await UpgradePrinters(imageFlowContextTarget, imageFlowContextSource));
        upgradeReports.Add(await UpgradeChannels(imageFlowContextTarget, imageFlowContextSource));
        try
        {
            // Any exception from reading or matching settings becomes a failed Settings report
            // instead of ending the whole upgrade.
            upgradeReports.Add(await UpgradeSettings(imageFlowContextTarget, imageFlowContextSource));
        }
        catch (Exception e)
        {
            upgradeReports.Add(new IfCommonData.Upgrade.UpgradeReport("Settings", false));
        }
        return upgradeReports;
    }

    private async Task<IList<IfCommonData.Upgrade.UpgradeReport>> UpgradeMinilabModels(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData65.Data.ImageFlowContext imageFlowSourceContext)
    {
        IList<IfCommonData.Upgrade.UpgradeReport> upgradeReports = new List<IfCommonData.Upgrade.UpgradeReport>();
        // Each source model is updated or inserted by Id, so the source Ids survive and the
        // MinilabModelId values copied later for inputs and outputs still point at them.
        foreach (var minilabModel in await imageFlowSourceContext.MinilabModels.ToListAsync())
        {
            var newModel = await targetContext.MinilabModels.FirstOrDefaultAsync(p=>p.Id==minilabModel.Id);
            if (newModel == null)
            {
                newModel = new MinilabModel();
                newModel.Id = minilabModel.Id;
                await targetContext.MinilabModels.AddAsync(newModel);
            }

            newModel.FolderFilter = minilabModel.FolderFilter;
            newModel.Mode = minilabModel.Mode;
            newModel.Name = minilabModel.Name;
            newModel.Type = minilabModel.Type;
        }
            
        // This check is by name and runs against the database. Models added in the loop above are
        // not saved yet, so only a HotfolderSize model already stored in the target prevents this
        // insert.
        if (await targetContext.MinilabModels.FirstOrDefaultAsync(p => p.Name == "HotfolderSize") == null)
        {
            await targetContext.MinilabModels.AddAsync(HotFolderSize());
        }
        try
        {
            // One save covers every model, so a single bad row out of ten marks the whole
            // Minilabmodels section as failed.
            await targetContext.SaveChangesAsync();
            upgradeReports.Add(new IfCommonData.Upgrade.UpgradeReport("Minilabmodels", true));
        }
        catch (Exception e)
        {
            upgradeReports.Add(new IfCommonData.Upgrade.UpgradeReport("Minilabmodels", false));
        }

        return upgradeReports;
    }

    /// <summary>
    /// Builds a minilab model with a constant Id, filter "*.*" and type "Y", so every upgraded
    /// database gets the same key for it.
    /// </summary>
    private MinilabModel HotFolderSize()
    {
        return new MinilabModel()
        {
            Id= Guid.Parse("7395290C-6DA3-42F2-BBA1-D5EBF40303A1"),
            FolderFilter = "*.*",
            Mode = 1,
            Name = "HotfolderSize",
            Type = "Y"
        };

    }
    private async Task<IList<IfCommonData.Upgrade.UpgradeReport>> UpgradeInputs(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData65.Data.ImageFlowContext imageFlowSourceContext)
    {
        IList<IfCommonData.Upgrade.UpgradeReport> upgradeReports = new List<IfCommonData.Upgrade.UpgradeReport>();
        // Existing target inputs are deleted and saved before anything is copied. If that delete
        // fails, the section returns one report named by the exception message and copies nothing.
        var inputs = await targetContext.Inputs.ToListAsync();
        targetContext.Inputs.RemoveRange(inputs);
        try
        {
            await targetContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            upgradeReports.Add(new IfCommonData.Upgrade.UpgradeReport(e.Message, false));
            return upgradeReports;
        }

        foreach (var input in  imageFlowSourceContext.Inputs)
        {
            var newInput = new Input();
            // The entity is tracked as soon as it is added, so the property assignments after this
            // line are still written by the next save.
            await targetContext.Inputs.AddAsync(newInput);
            // The source Id and MinilabModelId are kept, so this input relies on the models
            // upgraded before it.
            newInput.Id = input.Id;
            newInput.Name = input.Name;
            newInput.ArchiveFolder = input.ArchiveFolder;
            newInput.ArchiveMode = input.ArchiveMode;
            newInput.Folder = input.Folder;
            newInput.IsEnabled = input.IsEnabled;
            newInput.MinilabModelId = input.MinilabModelId;
            newInput.Options = input.Options;
            newInput.PrintCount = input.PrintCount;

            // Detail kinds are checked in this order: Fuji C8, NHotFolder, HotFolder,
            // HotFolderSize, Pdf. Only the first match is copied, and an input with none of them
            // is saved without a detail row.
            var fujiInput = await imageFlowSourceContext.FujiC8Inputs.FirstOrDefaultAsync(p => p.InputId == input.Id);
            if (fujiInput != null)
            {
                await UpgradeFujiC8(targetContext, fujiInput);
                // The continue passes over the save and the report below for this input; its
                // tracked rows are written by whichever SaveChangesAsync call runs next on the
                // target context.
                continue;
            }

            var nhf = await imageFlowSourceContext.NHotFolders.FirstOrDefaultAsync(p => p.InputId == input.Id);
            if (nhf != null)
            {
                await UpgradeNhf(targetContext,nhf);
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
                    var hotFolderSize = await imageFlowSourceContext.HotFolderSizes.FirstOrDefaultAsync(p => p.InputId == input.Id);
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

            try
            {
                // Saves this input together with its detail row; for an input named Lab1 the
                // report reads "Input: Lab1".
                await targetContext.SaveChangesAsync();
                upgradeReports.Add(new IfCommonData.Upgrade.UpgradeReport("Input: " + input.Name, true));
            }
            catch (Exception e)
            {
                // Failed rows are dropped from tracking, so the next save does not retry them.
                targetContext.ChangeTracker.Clear();
                upgradeReports.Add(new IfCommonData.Upgrade.UpgradeReport("Input: " + input.Name, false));
            }
        }

        return upgradeReports;
    }

    private async Task<IList<IfCommonData.Upgrade.UpgradeReport>> UpgradeOutputs(ImageFlowData66.Data.ImageFlowContext targetContext,ImageFlowData65.Data.ImageFlowContext imageFlowSourceContext)
    {
        IList<IfCommonData.Upgrade.UpgradeReport> upgradeReports = new List<IfCommonData.Upgrade.UpgradeReport>();
        // Same clear-then-rebuild pattern as the inputs: target outputs are deleted first, and a
        // failed delete ends the section with one report named by the exception message.
        var outputs = await targetContext.Outputs.ToListAsync();
        targetContext.Outputs.RemoveRange(outputs);
        try
        {
            await targetContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            upgradeReports.Add(new IfCommonData.Upgrade.UpgradeReport(e.Message, false));
            return upgradeReports;
        }

        foreach (var sourceOutput in imageFlowSourceContext.Outputs)
        {
            var output = new Output();
            await targetContext.Outputs.AddAsync(output);
            output.Name = sourceOutput.Name;
            output.Folder = sourceOutput.Folder;
            // The Id must be set before the detail lookups below, because they filter on output.Id
            // rather than on the source output.
            output.Id = sourceOutput.Id;
            output.IsEnabled = sourceOutput.IsEnabled;
            output.MinilabModelId = sourceOutput.MinilabModelId;
            output.Options = sourceOutput.Options;
            output.PcName = sourceOutput.PcName;
            output.PrintCount = sourceOutput.PrintCount;
            output.ReversePrint = sourceOutput.ReversePrint;


            // An order controller takes precedence: a WinPrinter row is only looked for when the
            // output has no order controller.
            var orderController =
                await imageFlowSourceContext.OrderControllers.FirstOrDefaultAsync(p => p.OutputId == output.Id);
            if (orderController != null)
            {
                 await UpgradeOrderController(targetContext, orderController);
            }
            else
            {
                var winPrinter =
                    await imageFlowSourceContext.WinPrinters.Include(p=>p.WinPrinterPages).FirstOrDefaultAsync(p => p.OutputId == output.Id);
                if (winPrinter != null)
                {
                    // The printer is upserted before its pages, and both are saved together by the
                    // save below.
                    await UpgradeWinPrinter(targetContext, winPrinter);
                    await UpgradeWinPrinterPage(targetContext, winPrinter);
                }
            }


            try
            {
                // A failed save clears the tracker and reports only this output, for example
                // "Output: Lab1" with false, and then goes on with the next output.
                await targetContext.SaveChangesAsync();
                upgradeReports.Add(new IfCommonData.Upgrade.UpgradeReport("Output: " + output.Name, true));
            }
            catch (Exception e)
            {
                targetContext.ChangeTracker.Clear();
                upgradeReports.Add(new IfCommonData.Upgrade.UpgradeReport("Output: " + output.Name, false));
            }
        }

        return upgradeReports;
    }

    /// <summary>
    /// Updates or inserts by OutputId, so each output has at most one target controller from this
    /// path. A null argument returns without changing anything.
    /// </summary>
    private async Task UpgradeOrderController(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData65.Data.OrderController orderController)
    {
        if (orderController == null)
        {
            return;
        }

        var existingOrderController = await targetContext.OrderControllers.FirstOrDefaultAsync(p=>p.OutputId==orderController.OutputId);
        if (existingOrderController == null)
        {
            existingOrderController = new ImageFlowData66.Data.OrderController();
            await targetContext.OrderControllers.AddAsync(existingOrderController);
            existingOrderController.OutputId = orderController.OutputId;
        }

        existingOrderController.Delay = orderController.Delay;
        existingOrderController.FilenameMode = orderController.FilenameMode;
        existingOrderController.IdPreset = orderController.IdPreset;
        existingOrderController.OrderIdMode = orderController.OrderIdMode;
        existingOrderController.Monitor = orderController.Monitor;
        existingOrderController.HasUpper = orderController.HasUpper;

    }

    /// <summary>
    /// Matched by OutputId rather than Id; OutputId is assigned on both the insert path and the
    /// update path.
    /// </summary>
    private async Task UpgradeWinPrinter(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData65.Data.WinPrinter winPrinter)
    {
        var newWinprinter= await targetContext.WinPrinters.FirstOrDefaultAsync(p=>p.OutputId == winPrinter.OutputId);
        if (newWinprinter == null)
        {
            newWinprinter = new WinPrinter();
            await targetContext.WinPrinters.AddAsync(newWinprinter);
        }
        newWinprinter.OutputId= winPrinter.OutputId;
        newWinprinter.PrinterName = winPrinter.PrinterName;
        newWinprinter.OrderPrintType = winPrinter.OrderPrintType;
        newWinprinter.PrintMode= winPrinter.PrintMode;
    }

    /// <summary>
    /// Each page is updated or inserted by its own Id. Borderless and Duplex are converted with an
    /// explicit cast to the nullable int fields of the target.
    /// </summary>
    private async Task UpgradeWinPrinterPage(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData65.Data.WinPrinter winPrinter)
    {
        var pages = winPrinter.WinPrinterPages;
        foreach (var winPrinterPage in pages)
        {
            var newPage = await targetContext.WinPrinterPages.FirstOrDefaultAsync(p => p.Id == winPrinterPage.Id);
            if (newPage == null)
            {
                newPage = new WinPrinterPage();
                await targetContext.WinPrinterPages.AddAsync(newPage);
                newPage.Id = winPrinterPage.Id;
            }

            // WinPrinterId is copied unchanged, so the page keeps pointing at the same printer key
            // it had in the source.
            newPage.WinPrinterId = winPrinterPage.WinPrinterId;
            newPage.Borderless = (int?)winPrinterPage.Borderless;
            newPage.Description = winPrinterPage.Description;
            newPage.DevModeBytes = winPrinterPage.DevModeBytes;
            newPage.Dpi = winPrinterPage.Dpi;
            newPage.Duplex = (int?)winPrinterPage.Duplex;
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


    /// <summary>
    /// Updates or inserts the Fuji C8 row by InputId and carries over only OrderHeader. A null
    /// argument leaves the context unchanged.
    /// </summary>
    private async Task UpgradeFujiC8(ImageFlowData66.Data.ImageFlowContext context, ImageFlowData65.Data.FujiC8Input fujiC8Input)
    {
        if (fujiC8Input == null)
        {
            return;
        }
        var newInput = await context.FujiC8Inputs.FirstOrDefaultAsync(p => p.InputId == fujiC8Input.InputId);
        if (newInput == null)
        {
            newInput = new ImageFlowData66.Data.FujiC8Input();
            newInput.InputId = fujiC8Input.InputId;
            context.FujiC8Inputs.Add(newInput);
        }

        newInput.OrderHeader = fujiC8Input.OrderHeader;
    }

    /// <summary>
    /// Same upsert-by-InputId pattern; BackprintMode is the only field carried over.
    /// </summary>
    private async Task UpgradeNhf(ImageFlowData66.Data.ImageFlowContext context ,ImageFlowData65.Data.NHotFolder nHotFolder)
    {
        if (nHotFolder == null)
        {
            return;
        }
        var newInput =
            await context.NHotFolders.FirstOrDefaultAsync(p=> p.InputId==nHotFolder.InputId);
        if (newInput == null)
        {
            newInput = new NHotFolder();
            newInput.InputId = nHotFolder.InputId;
            context.NHotFolders.Add(newInput);
        }

        newInput.BackprintMode = nHotFolder.BackprintMode;
    }

    /// <summary>
    /// Same upsert-by-InputId pattern, copying the sort mode, sort order and wait time.
    /// </summary>
    private async Task UpgradeHotfolder(ImageFlowData66.Data.ImageFlowContext context, ImageFlowData65.Data.HotFolder hotFolder)
    {
        if (hotFolder == null)
        {
            return;
        }
        var newInput =
            await context.HotFolders.FirstOrDefaultAsync(p=> p.InputId == hotFolder.InputId);
        if (newInput == null)
        {
            newInput = new ImageFlowData66.Data.HotFolder();
            newInput.InputId = hotFolder.InputId;
            context.HotFolders.Add(newInput);
        }

        newInput.SortMode = hotFolder.SortMode;
        newInput.SortOrder = hotFolder.SortOrder;
        newInput.WaitTime = hotFolder.WaitTime;
    }

    private async Task UpgradeHotfolderSize(ImageFlowData66.Data.ImageFlowContext context, ImageFlowData65.Data.HotFolderSize hotFolder)
    {
        if (hotFolder == null)
        {
            return;
        }
        var newInput =
            await context.HotFolderSizes.FirstOrDefaultAsync(p=> p.InputId == hotFolder.InputId);
        if (newInput == null)
        {
            newInput = new ImageFlowData66.Data.HotFolderSize();
            newInput.InputId = hotFolder.InputId;
            context.HotFolderSizes.Add(newInput);
        }

        // Mode is always reset to 0 and is not taken from the source row, so any earlier target
        // value is overwritten.
        newInput.Mode = 0;
        newInput.SortMode = hotFolder.SortMode;
        newInput.SortOrder = hotFolder.SortOrder;
        newInput.WaitTime = hotFolder.WaitTime;
    }

    /// <summary>
    /// Same upsert-by-InputId pattern, copying the Cm, Crop, Dpi and Profile values.
    /// </summary>
    private async Task UpgradePdf(ImageFlowData66.Data.ImageFlowContext context, ImageFlowData65.Data.Pdf pdf)
    {
        if (pdf == null)
        {
            return;
        }
        var newInput =
            await context.Pdfs.FirstOrDefaultAsync(p=> p.InputId==pdf.InputId);
        if (newInput == null)
        {
            newInput = new Pdf();
            newInput.InputId = pdf.InputId;
            context.Pdfs.Add(newInput);
        }

        newInput.Cm = pdf.Cm;
        newInput.Crop = pdf.Crop;
        newInput.Dpi = pdf.Dpi;
        newInput.Profile = pdf.Profile;
    }
    /// <summary>
    /// Printers are not cleared first; each one is updated or inserted by Id and saved on its own.
    /// The first failed save returns a failed Printers report and skips the remaining printers,
    /// while the ones saved before it stay in the target.
    /// </summary>
    private async Task<IfCommonData.Upgrade.UpgradeReport> UpgradePrinters(ImageFlowData66.Data.ImageFlowContext targetContext,ImageFlowData65.Data.ImageFlowContext imageFlowSourceContext)
    {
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
            try
            {
                await targetContext.SaveChangesAsync();
            }
            catch (Exception e)
            {
                return new IfCommonData.Upgrade.UpgradeReport("Printers",false);
            }
        }

        return new IfCommonData.Upgrade.UpgradeReport("Printers",true);

    }

    private async Task<IfCommonData.Upgrade.UpgradeReport> UpgradeChannels(ImageFlowData66.Data.ImageFlowContext targetContext,ImageFlowData65.Data.ImageFlowContext imageFlowSourceContext)
    {
        // Channel lookups are deleted and rebuilt, and the section is reported under the name
        // "Matching". If the delete fails, the report is named by the exception message instead.
        var channels = await targetContext.ChannelLookups.ToListAsync();
        targetContext.ChannelLookups.RemoveRange(channels);
        try
        {
            await targetContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            return new IfCommonData.Upgrade.UpgradeReport(e.Message, false);
            
        }
        foreach (var sourceLookup in imageFlowSourceContext.ChannelLookups)
        {
            // The table was just emptied, so a match here can only be a row saved earlier in this
            // loop with the same Id.
            var channelLookup= await targetContext.ChannelLookups.SingleOrDefaultAsync(p=>p.Id== sourceLookup.Id);
            if (channelLookup == null)
            {
                channelLookup = new ImageFlowData66.Data.ChannelLookup();
                await targetContext.ChannelLookups.AddAsync(channelLookup);
                channelLookup.Id= sourceLookup.Id;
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
                

            try
            {
                // Saved row by row; the first failure stops the loop with a failed Matching
                // report, and the rows saved before it remain.
                await targetContext.SaveChangesAsync();
            }
            catch (Exception e)
            {
                return new IfCommonData.Upgrade.UpgradeReport("Matching",false);
            }
        }
        return new IfCommonData.Upgrade.UpgradeReport("Matching",true);
    }


    /// <summary>
    /// Settings are not cleared, so target settings missing from the source are kept. Each source
    /// setting is updated or inserted by Id, copying Value and Setting1.
    /// </summary>
    private async Task<IfCommonData.Upgrade.UpgradeReport> UpgradeSettings(ImageFlowData66.Data.ImageFlowContext context,
        ImageFlowData65.Data.ImageFlowContext imageFlowSourceContext)
    {
        foreach (var sourceSetting in imageFlowSourceContext.Settings)
        {
            var setting = await context.Settings.SingleOrDefaultAsync(p => p.Id == sourceSetting.Id);
            if (setting == null)
            {
                setting = new ImageFlowData66.Data.Setting();
                setting.Id = sourceSetting.Id;
                await context.Settings.AddAsync(setting);
            }

            setting.Value = sourceSetting.Value;
            setting.Setting1 = sourceSetting.Setting1;
        }

        try
        {
            // One save covers every setting, so a single failing row makes the whole Settings
            // report false.
            await context.SaveChangesAsync();
            {
                return new IfCommonData.Upgrade.UpgradeReport("Settings", true);
            }
        }
        catch (Exception e)
        {
            return new IfCommonData.Upgrade.UpgradeReport("Settings", false);
        }
    }
}

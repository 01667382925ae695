/*
 * Copies configuration rows from a version-60 ImageFlow database into a version-66 one through two
 * EF Core contexts, and returns a list of UpgradeReport entries that say which parts succeeded.
 * The public overloads open or create the target, open the source, and hand both to
 * UpgradeContexts, which runs fixed steps in order: minilab models, inputs, outputs, printers,
 * channel lookups, then settings. Inputs, outputs and channel lookups first delete every target
 * row and then re-add the source rows. Models, printers and settings are upserted by Id, so target
 * rows missing from the source survive. The small helper methods only stage changes on the target
 * context's change tracker, and the step that calls them saves those changes.
 */
using IfCommonData.Upgrade;
using ImageFlowData66.Data;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Upgrade
{
    /// <summary>
    /// Holds no fields; each call works only through the contexts it opens or is given.
    /// </summary>
    public class UpgradeV60
    {
        /// <summary>
        /// Upgrades into a target file the caller chooses; await using disposes both contexts when
        /// the method returns. If the target already holds data, the merge rules of each step apply
        /// to it.
        /// </summary>
        public async Task<IList<UpgradeReport>> UpgradeV60File(string sourceFile, string targetFile)
        {
            await using var targetContext = new ImageFlowData66.Data.ImageFlowContext(targetFile);

            // The target schema has to be in place before any step queries or writes the target
            // tables.
            await targetContext.Database.EnsureCreatedAsync();

            await using var sourceContext = new ImageFlowData60.Data.ImageFlowContext(sourceFile);
            return await UpgradeContexts(targetContext, sourceContext);
        }

        /// <summary>
        /// Upgrades into a new temporary file and returns its path, or null if any step reported
        /// failure.
        /// </summary>
        public async Task<string?> UpgradeV60File(string sourceFile)
        {
            var targetFile = Path.GetTempFileName();

            var targetContext = new ImageFlowData66.Data.ImageFlowContext(targetFile);
            // GetTempFileName has created the file empty, so the context does not build the schema.
            await targetContext.Database.EnsureCreatedAsync();

            var sourceContext = new ImageFlowData60.Data.ImageFlowContext(sourceFile);
            // Exceptions that escape the steps propagate from here; only results reported as
            // UpgradeReport objects reach the success check below.
            var reports = await UpgradeContexts(targetContext, sourceContext);

            await sourceContext.DisposeAsync();
            await targetContext.DisposeAsync();


            // UpgradeContexts yields at least four reports (models, printers, channel lookups,
            // settings), so the list is never empty. For example, 2 inputs and 3 outputs give
            // 1+2+3+1+1+1 = 9 reports, and a single false among them makes the method return null.
            if (reports.All(p => p.Success))
                return targetFile;

            return null;
        }

        /// <summary>
        /// Reports come back in step order. Models give one entry, inputs and outputs give one per
        /// source row (or one entry holding an exception message if the initial delete fails), and
        /// printers, channels and settings give one each.
        /// </summary>
        private async Task<IList<UpgradeReport>> UpgradeContexts(ImageFlowData66.Data.ImageFlowContext imageFlowContextTarget, ImageFlowData60.Data.ImageFlowContext imageFlowContextSource)
        {
            var upgradeReports = new List<UpgradeReport>();
            // Models first, so inputs and outputs find the models they refer to.
            upgradeReports.AddRange(await UpgradeMinilabModels(imageFlowContextTarget, imageFlowContextSource));
            upgradeReports.AddRange(await UpgradeInputs(imageFlowContextTarget, imageFlowContextSource));
            upgradeReports.AddRange(await UpgradeOutputs(imageFlowContextTarget, imageFlowContextSource));

            
            upgradeReports.Add(await UpgradePrinters(imageFlowContextTarget, imageFlowContextSource));
            upgradeReports.Add(await UpgradeChannels(imageFlowContextTarget, imageFlowContextSource));

            // UpgradeSettings catches failures of its own save, but an exception thrown while it
            // loops, for example SingleOrDefaultAsync meeting two rows with one Id, is caught here
            // and recorded as a failed "Settings" report.
            try
            {
                upgradeReports.Add(await UpgradeSettings(imageFlowContextTarget, imageFlowContextSource));
            }
            catch (Exception)
            {
                upgradeReports.Add(new UpgradeReport("Settings", false));
            }

            return upgradeReports;
        }



        /// <summary>
        /// Upserts every source model into the target by Id and commits them all with one save, so
        /// the list it returns always holds exactly one "Minilabmodels" entry.
        /// </summary>
        private async Task<IList<UpgradeReport>> UpgradeMinilabModels(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData60.Data.ImageFlowContext imageFlowSourceContext)
        {
            IList<UpgradeReport> upgradeReports = new List<UpgradeReport>();

            var models = await imageFlowSourceContext.MinilabModels.ToListAsync();
            foreach (var minilabModel in models) 
            {
                // An existing target row with the same Id is overwritten field by field. A missing
                // one is created with the source Id, so the MinilabModelId values copied later by
                // inputs and outputs still point at it.
                var newModel = await targetContext.MinilabModels.FirstOrDefaultAsync(p => p.Id == minilabModel.Id);
                if(newModel == null)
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
            
            // The extra model is added only when no target model carries that Name; the check is
            // by Name, while HotFolderSize supplies its own fixed Id.
            if(await targetContext.MinilabModels.FirstOrDefaultAsync(p => p.Name == "HotfolderSize") == null)
                await targetContext.MinilabModels.AddAsync(HotFolderSize());

            // One save for all models means one failing row marks the whole step as failed.
            try
            {
                await targetContext.SaveChangesAsync();
                upgradeReports.Add(new UpgradeReport("Minilabmodels", true));
            }
            catch (Exception)
            {
                upgradeReports.Add(new UpgradeReport("Minilabmodels", false));
            }
            return upgradeReports;
        }

        /// <summary>
        /// Builds the model with a hard-coded Id, so every database this method fills gets that row
        /// under the same identity.
        /// </summary>
        private MinilabModel HotFolderSize()
        {
            return new MinilabModel()
            {
                Id = Guid.Parse("7395290C-6DA3-42F2-BBA1-D5EBF40303A1"),
                FolderFilter = "*.*",
                Mode = 1,
                Name = "HotfolderSize",
                Type = "Y"
            };
        }

        /// <summary>
        /// Replaces the target inputs as a whole. The delete is saved on its own first; if that
        /// save throws, the method returns one report carrying the exception message and copies no
        /// inputs.
        /// </summary>
        private async Task<IList<UpgradeReport>> UpgradeInputs(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData60.Data.ImageFlowContext imageFlowSourceContext)
        {
            IList<UpgradeReport> upgradeReports = new List<UpgradeReport>();
            var inputs = await targetContext.Inputs.ToListAsync();
            targetContext.Inputs.RemoveRange(inputs);
            try
            {
                await targetContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                upgradeReports.Add(new UpgradeReport(ex.Message, false));
                return upgradeReports;
            }

            // Each source input keeps its own Id and MinilabModelId, so this step relies on the
            // models saved by the step before it.
            foreach (var input in imageFlowSourceContext.Inputs)
            {
                var newInput = new Input();
                await targetContext.Inputs.AddAsync(newInput);
                newInput.Id = input.Id;
                newInput.Name = input.Name;
                newInput.ArchiveFolder = input.ArchiveFolder;
                newInput.ArchiveMode = input.ArchiveMode;
                newInput.Folder = input.Folder;
                newInput.IsEnabled = input.IsEnabled;
                newInput.MinilabModelId = input.MinilabModelId;
                newInput.Options = input.Options;
                newInput.PrintCount = input.PrintCount;

                // The subtype row is looked for in a fixed order: FujiC8, then NHotFolder, then
                // HotFolder, then Pdf. Only the first match is copied. For example, an input that
                // has both a HotFolder row and a Pdf row gets only the HotFolder row, and an input
                // with none of the four is copied without a subtype.
                var fujiC8Input = await imageFlowSourceContext.FujiC8Inputs.FirstOrDefaultAsync(p => p.InputId == input.Id);
                if (fujiC8Input != null)
                {
                    await UpgradeFujiC8(targetContext, fujiC8Input);
                }
                else
                {
                    var nhfInput = await imageFlowSourceContext.NHotFolders.FirstOrDefaultAsync(p => p.InputId == input.Id);
                    if(nhfInput != null)
                    {
                        await UpgradeNhf(targetContext, nhfInput);
                    }
                    else
                    {
                        var hotfolder = await imageFlowSourceContext.HotFolders.FirstOrDefaultAsync(p => p.InputId == input.Id);
                        if(hotfolder != null)
                        {
                            await UpgradeHotfolder(targetContext, hotfolder);
                        }
                        else
                        {
                            var pdfInput = await imageFlowSourceContext.Pdfs.FirstOrDefaultAsync(p => p.InputId == input.Id);
                            if (pdfInput != null)
                            {
                                await UpgradePdf(targetContext, pdfInput);
                            }
                        }
                    }
                }

                // The changes are saved once per input, so a failing input yields one false
                // "Input: name" report while later inputs are still tried.
                try
                {
                    await targetContext.SaveChangesAsync();
                    upgradeReports.Add(new UpgradeReport($"Input: {input.Name}", true));
                }
                catch (Exception)
                {
                    // Failed rows are dropped from tracking, so the next save does not retry them.
                    targetContext.ChangeTracker.Clear();
                    upgradeReports.Add(new UpgradeReport($"Input: {input.Name}", false));
                }
            }

            return upgradeReports;
        }

        /// <summary>
        /// Replaces the target outputs with the same delete-then-copy pattern as UpgradeInputs. A
        /// failed delete returns a single report holding the exception message.
        /// </summary>
        private async Task<IList<UpgradeReport>> UpgradeOutputs(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData60.Data.ImageFlowContext imageFlowSourceContext)
        {
            IList<UpgradeReport> upgradeReports = new List<UpgradeReport>();
            var outputs = await targetContext.Outputs.ToListAsync();
            targetContext.Outputs.RemoveRange(outputs);
            try
            {
                await targetContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                upgradeReports.Add(new UpgradeReport(ex.Message, false));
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


                // The lookup uses newOutput.Id, which was set from output.Id above. An
                // OrderController takes priority over a WinPrinter, and an output with neither is
                // copied without a subtype.
                var orderController = await imageFlowSourceContext.OrderControllers.FirstOrDefaultAsync(p => p.OutputId == newOutput.Id);
                if (orderController != null)
                {
                    await UpgradeOrderController(targetContext, orderController);
                }
                else
                {
                    // Include fills winprinter.WinPrinterPages, the collection that
                    // UpgradeWinPrinterPage walks. Without it, the pages would not be loaded by
                    // this query.
                    var winprinter = await imageFlowSourceContext.WinPrinters
                        .Include(p => p.WinPrinterPages)
                        .FirstOrDefaultAsync(p => p.OutputId == newOutput.Id);
                    if (winprinter != null)
                    {
                        await UpgradeWinPrinter(targetContext, winprinter);
                        await UpgradeWinPrinterPage(targetContext, winprinter);
                    }
                }

                // The changes are saved per output. After a failure the tracker is cleared the
                // same way UpgradeInputs does it, so the next output's save does not carry this
                // output's rows.
                try
                {
                    await targetContext.SaveChangesAsync();
                    upgradeReports.Add(new UpgradeReport($"Output: {output.Name}", true));
                }
                catch (Exception)
                {
                    targetContext.ChangeTracker.Clear();
                    upgradeReports.Add(new UpgradeReport($"Output: {output.Name}", false));
                }
            }

            return upgradeReports;
        }

        /// <summary>
        /// Upserts the order-controller row keyed by OutputId and only stages it; the save in
        /// UpgradeOutputs commits it. A null argument leaves the context unchanged.
        /// </summary>
        private async Task UpgradeOrderController(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData60.Data.OrderController orderController)
        {
            if (orderController == null)
                return;

            var targetEntity = await targetContext.OrderControllers.FirstOrDefaultAsync(p => p.OutputId == orderController.OutputId);
            if(targetEntity == null)
            {
                targetEntity = new OrderController();
                await targetContext.OrderControllers.AddAsync(targetEntity);
                targetEntity.OutputId = orderController.OutputId;
            }

            targetEntity.Delay = orderController.Delay;
            targetEntity.FilenameMode = orderController.FilenameMode;
            targetEntity.IdPreset = orderController.IdPreset;
            targetEntity.OrderIdMode = orderController.OrderIdMode;
            targetEntity.Monitor = orderController.Monitor;
            targetEntity.HasUpper = orderController.HasUpper;
        }

        /// <summary>
        /// Upserts keyed by OutputId. No Id is copied from the source printer, and OutputId is
        /// written on both the insert and the update path.
        /// </summary>
        private async Task UpgradeWinPrinter(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData60.Data.WinPrinter winPrinter)
        {
            var newWinprinter = await targetContext.WinPrinters.FirstOrDefaultAsync(p => p.OutputId == winPrinter.OutputId);
            if (newWinprinter == null)
            {
                newWinprinter = new WinPrinter();
                await targetContext.WinPrinters.AddAsync(newWinprinter);
            }
            newWinprinter.OutputId = winPrinter.OutputId;
            newWinprinter.PrinterName = winPrinter.PrinterName;
            newWinprinter.OrderPrintType = winPrinter.OrderPrintType;
            newWinprinter.PrintMode = winPrinter.PrintMode;
        }

        /// <summary>
        /// Upserts each loaded page by its own Id and keeps the source WinPrinterId on it. Nothing
        /// is saved here.
        /// </summary>
        private async Task UpgradeWinPrinterPage(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData60.Data.WinPrinter winPrinter)
        {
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
                // Borderless and Duplex are converted with explicit casts to int? to fit the
                // target properties; a null source value stays null.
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
        /// Upserts the FujiC8 row keyed by InputId and carries over only OrderHeader. The
        /// synchronous Add stages the row the same way AddAsync does elsewhere, and the caller's
        /// save commits it.
        /// </summary>
        private async Task UpgradeFujiC8(ImageFlowData66.Data.ImageFlowContext context, ImageFlowData60.Data.FujiC8Input fujiC8Input)
        {
            if(fujiC8Input == null)
                return;
            var newFujiC8 = await context.FujiC8Inputs.FirstOrDefaultAsync(p => p.InputId == fujiC8Input.InputId);
            if(newFujiC8 == null)
            {
                newFujiC8 = new FujiC8Input();
                newFujiC8.InputId = fujiC8Input.InputId;
                context.FujiC8Inputs.Add(newFujiC8);
            }
            newFujiC8.OrderHeader = fujiC8Input.OrderHeader;
        }

        /// <summary>
        /// Upserts the NHotFolder row keyed by InputId and carries over only BackprintMode; nothing
        /// is saved here.
        /// </summary>
        private async Task UpgradeNhf(ImageFlowData66.Data.ImageFlowContext context, ImageFlowData60.Data.NHotFolder nHotFolder)
        {
            if(nHotFolder == null)
                return;
            var newInput = await context.NHotFolders.FirstOrDefaultAsync(p => p.InputId == nHotFolder.InputId);
            if (newInput == null)
            {
                newInput = new NHotFolder();
                newInput.InputId = nHotFolder.InputId;
                context.NHotFolders.Add(newInput);
            }
            newInput.BackprintMode = nHotFolder.BackprintMode;
        }

        /// <summary>
        /// Upserts the HotFolder row keyed by InputId and copies SortMode, SortOrder and WaitTime;
        /// nothing is saved here.
        /// </summary>
        private async Task UpgradeHotfolder(ImageFlowData66.Data.ImageFlowContext context, ImageFlowData60.Data.HotFolder hotFolder)
        {
            if (hotFolder == null)
                return;
            var newInput = await context.HotFolders.FirstOrDefaultAsync(p => p.InputId == hotFolder.InputId);
            if (newInput == null)
            {
                newInput = new HotFolder();
                newInput.InputId = hotFolder.InputId;
                context.HotFolders.Add(newInput);
            }
            newInput.SortMode = hotFolder.SortMode;
            newInput.SortOrder = hotFolder.SortOrder;
            newInput.WaitTime = hotFolder.WaitTime;
        }

        /// <summary>
        /// Upserts the Pdf row keyed by InputId and copies Cm, Crop, Dpi and Profile; nothing is
        /// saved here.
        /// </summary>
        private async Task UpgradePdf(ImageFlowData66.Data.ImageFlowContext context, ImageFlowData60.Data.Pdf pdf)
        {
            if (pdf == null)
                return;
            var newInput = await context.Pdfs.FirstOrDefaultAsync(p => p.InputId == pdf.InputId);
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
        /// Upserts printers by Id without deleting target rows first. The changes are saved after
        /// each printer. The first failing save returns a false "Printers" report and leaves the
        /// remaining printers unprocessed; an empty source returns true.
        /// </summary>
        private async Task<UpgradeReport> UpgradePrinters(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData60.Data.ImageFlowContext imageFlowSourceContext)
        {
            var sourcePrinters = await imageFlowSourceContext.Printers.ToListAsync();

            foreach (var printer in sourcePrinters)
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
                catch (Exception)
                {
                    return new UpgradeReport($"Printers", false);
                }
            }
            return new UpgradeReport($"Printers", true);
        }

        /// <summary>
        /// Replaces the target channel lookups. A failed delete returns a report holding the
        /// exception message, while the copy itself reports under the name "Matching".
        /// </summary>
        private async Task<UpgradeReport> UpgradeChannels(ImageFlowData66.Data.ImageFlowContext targetContext, ImageFlowData60.Data.ImageFlowContext imageFlowSourceContext)
        {
            var channels = await targetContext.ChannelLookups.ToListAsync();
            targetContext.ChannelLookups.RemoveRange(channels);
            try
            {
                await targetContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                return new UpgradeReport(ex.Message, false);
            }

            foreach (var sourceLookup in imageFlowSourceContext.ChannelLookups)
            {
                // After the delete above the table starts empty, so this lookup only finds a row
                // saved earlier in this loop under the same Id. SingleOrDefaultAsync throws if it
                // matches more than one row.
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

                // The changes are saved per lookup. The first failure ends the loop with a single
                // false "Matching" report, so this step never returns more than one report.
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
        /// Upserts settings by Id, copying Value and Setting1, and keeps target settings that have
        /// no source counterpart. All settings are committed with one save.
        /// </summary>
        private async Task<UpgradeReport> UpgradeSettings(ImageFlowData66.Data.ImageFlowContext context, ImageFlowData60.Data.ImageFlowContext imageFlowVer6Context)
        {
            foreach (var item in imageFlowVer6Context.Settings)
            {
                var setting = await context.Settings.SingleOrDefaultAsync(p => p.Id == item.Id);
                if (setting == null)
                {
                    setting = new ImageFlowData66.Data.Setting();
                    setting.Id = item.Id;
                    await context.Settings.AddAsync(setting);
                }
                setting.Value = item.Value;
                setting.Setting1 = item.Setting1;
            }
            try
            {
                // Any failure in this single save marks the whole settings step as false;
                // exceptions raised inside the loop above are left to UpgradeContexts.
                await context.SaveChangesAsync();
                return new UpgradeReport("Settings", true);
            }
            catch (Exception)
            {
                return new UpgradeReport("Settings", false);
            }
        }
    }
}

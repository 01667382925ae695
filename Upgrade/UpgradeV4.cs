/*
 * Copies the configuration held in an older database file into a newer one, through two Entity
 * Framework contexts with one opened on each file. The public entry point runs private steps in
 * turn on both contexts. Each step returns UpgradeReport values that name an item and say whether
 * it was saved. Inputs, outputs and channel mappings first delete the target's existing rows and
 * then copy the source rows with their Ids. Settings, input sub-records and order controllers are
 * updated in place or added when missing, and win printers and pages are added to what is already
 * there.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Collections;
using System.Linq;
using IfCommonData;
using IfCommonData.Upgrade;
using ImageFlowData4;
using ImageFlowData65.Data;
using Input = ImageFlowData65.Data.Input;

namespace Upgrade
{
    public class UpgradeV4
    {
        /// <summary>
        /// Maps each source setting name to its value, for callers to read after an upgrade has
        /// run. It is filled by the settings step and is never cleared.
        /// </summary>
        public Dictionary<string, string> SettingsDictionary = new Dictionary<string, string>();
        /// <summary>
        /// The order is fixed: inputs and outputs are rebuilt before the channel mappings, which
        /// refer to their Ids, then settings and, last, the Windows printers and their pages. Each
        /// step saves on its own, so an earlier step's writes stay in place if a later one fails.
        /// </summary>
        public async Task<IList<UpgradeReport>> UpgradeV4File(string sourceFile, string targetFile)
        {
            var upgradeReports = new List<UpgradeReport>();
            // Both contexts are disposed when the method ends, whether it returns or throws. An
            // exception that a step does not catch itself ends the whole run.
            await using var imageFlowContextSource = new ImageFlowVer4Context(sourceFile);
            await using var imageFlowContextTarget = new ImageFlowContext(targetFile);
            var inputUpgradeReports = await Upgrade4Inputs(imageFlowContextTarget, imageFlowContextSource);
            upgradeReports.AddRange(inputUpgradeReports);
            var outputUpgradeReports = await Upgrade4Outputs(imageFlowContextTarget, imageFlowContextSource);
            upgradeReports.AddRange(outputUpgradeReports);
            var channelUpgradeReport = await Upgrade4Channels(imageFlowContextTarget, imageFlowContextSource);
            upgradeReports.Add(channelUpgradeReport);
            var settingsUpgradeReport = await Upgrade4Settings(imageFlowContextTarget, imageFlowContextSource);
            upgradeReports.Add(settingsUpgradeReport);
            upgradeReports.Add(await UpgradeWinPrinters(imageFlowContextTarget, imageFlowContextSource));
            upgradeReports.Add(await UpgradeWinPrinterPages(imageFlowContextTarget, imageFlowContextSource));
            return upgradeReports;
        }

        private async Task<IList<UpgradeReport>> Upgrade4Inputs(ImageFlowContext context, ImageFlowVer4Context imageFlowVer4Context)
        {
            IList<UpgradeReport> upgradeReports = new List<UpgradeReport>();
            //remove all inputs
            var inputs = await context.Inputs.ToListAsync();
            // The deletion is saved before anything is copied. If it fails, the step reports the
            // exception message as one failed item and copies no inputs.
            context.Inputs.RemoveRange(inputs);
            try
            {
                await context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                upgradeReports.Add(new UpgradeReport(ex.Message, false));
                return upgradeReports;
            }

            // Source inputs are loaded into a list before the loop, which then runs further
            // queries on the same source context for each input.
            var imageFlowInputVer4 = await imageFlowVer4Context.Inputs.ToListAsync();
            foreach (var input in imageFlowInputVer4)
            {
                // The target minilab model must have a name exactly equal to the source Model
                // text. An input with no such model is skipped and gets no report entry.
                var minilabModelId = context.MinilabModels.FirstOrDefault(p => p.Name == input.Model)?.Id;
                if (minilabModelId != null)
                {
                    var newinput = new Input();
                    context.Inputs.Add(newinput);
                    newinput.Name = input.Name;
                    // The source Id is kept, so channel mappings copied later still point at this
                    // input.
                    newinput.Id = input.Id;
                    newinput.Folder = input.Folder;
                    // A Mode of 1 or above enables the input. A Mode of 0 or below leaves it
                    // disabled.
                    newinput.IsEnabled = input.Mode > 0;
                    newinput.ArchiveMode = input.Delete;
                    newinput.Options = input.OPTIONS;
                    newinput.MinilabModelId = minilabModelId.Value;

                    // Each sub-record is found in the source by comparing the Ids as text, and
                    // only the first match is passed on. A null result makes the helper return
                    // without changes.
                    var fujiC8Input = await imageFlowVer4Context.FujiC8Input.FirstOrDefaultAsync(p => p.InputId.ToString()==newinput.Id.ToString());
                    await UpgradeFujiC8(context, fujiC8Input);

                    var nhf = await imageFlowVer4Context.NHotFolder.FirstOrDefaultAsync(p => p.InputId.ToString() == newinput.Id.ToString());
                    await UpgradeNhf(context, nhf);
                    var hotfolder = await imageFlowVer4Context.HotFolder.FirstOrDefaultAsync(p => p.InputId.ToString() == newinput.Id.ToString());
                    await UpgradeHotfolder(context, hotfolder);
                    var pdf = await imageFlowVer4Context.Pdfs.FirstOrDefaultAsync(p => p.InputId.ToString() == newinput.Id.ToString());
                    await UpgradePdf(context, pdf);
                    // Each input is saved on its own, so one failing input is reported as failed
                    // and does not stop the others. Its failed rows are dropped from tracking, so
                    // the next save does not try them again.
                    try
                    {
                        await context.SaveChangesAsync();
                        upgradeReports.Add(new UpgradeReport(input.Name, true));
                    }
                    catch (Exception ex)
                    {
                        context.ChangeTracker.Clear();
                        upgradeReports.Add(new UpgradeReport(input.Name, false));
                    }
                }
            }
            return upgradeReports;
        }

        /// <summary>
        /// Updates the target's Fuji C8 row for the same input Id, or adds one if there is none,
        /// and copies only the order header.
        /// </summary>
        private async Task UpgradeFujiC8(ImageFlowContext context, ImageFlowData4.FujiC8Input? fujiC8Input)
        {
            if (fujiC8Input == null) return;
            var newFujiC8Input = await context.FujiC8Inputs.FirstOrDefaultAsync(p => p.InputId == fujiC8Input.InputId);
            if (newFujiC8Input == null)
            {
                newFujiC8Input = new ImageFlowData65.Data.FujiC8Input();
                newFujiC8Input.InputId = fujiC8Input.InputId;
                context.FujiC8Inputs.Add(newFujiC8Input);
            }
            newFujiC8Input.OrderHeader = fujiC8Input.OrderHeader;
        }

        /// <summary>
        /// Updates or adds the target row for the same input Id, and copies only the backprint
        /// mode.
        /// </summary>
        private async Task UpgradeNhf(ImageFlowContext context, ImageFlowData4.NHotFolder? nHotFolder)
        {
            if (nHotFolder == null) return;
            var newNhotFolder = await context.NHotFolders.FirstOrDefaultAsync(p => p.InputId == nHotFolder.InputId);
            if (newNhotFolder == null)
            {
                newNhotFolder = new ImageFlowData65.Data.NHotFolder();
                newNhotFolder.InputId = nHotFolder.InputId;
                context.NHotFolders.Add(newNhotFolder);
            }
            newNhotFolder.BackprintMode = nHotFolder.BackprintMode;
        }

        /// <summary>
        /// Updates or adds the target hot folder for the same input Id, and copies its sort mode,
        /// sort order and wait time.
        /// </summary>
        private async Task UpgradeHotfolder(ImageFlowContext context, ImageFlowData4.HotFolder? hotFolder)
        {
            if (hotFolder == null) return;
            var newHotfolder = await context.HotFolders.FirstOrDefaultAsync(p => p.InputId == hotFolder.InputId);
            if(newHotfolder == null)
            {
                newHotfolder = new ImageFlowData65.Data.HotFolder();
                newHotfolder.InputId = hotFolder.InputId;
                context.HotFolders.Add(newHotfolder);
            }
            newHotfolder.SortMode = hotFolder.SortMode;
            newHotfolder.SortOrder = hotFolder.SortOrder;
            newHotfolder.WaitTime = hotFolder.WaitTime;
        }

        /// <summary>
        /// Updates or adds the target PDF row for the same input Id, and copies its Cm, crop, DPI
        /// and profile values.
        /// </summary>
        private async Task UpgradePdf(ImageFlowContext context, ImageFlowData4.Pdf? pdf)
        {
            if (pdf == null) return;
            var newPdf = await context.Pdfs.FirstOrDefaultAsync(p => p.InputId == pdf.InputId);
            if (newPdf == null)
            {
                newPdf = new ImageFlowData65.Data.Pdf();
                newPdf.InputId = pdf.InputId;
                context.Pdfs.Add(newPdf);
            }
            newPdf.Cm = pdf.Cm;
            newPdf.Crop = pdf.Crop;
            newPdf.Dpi = pdf.Dpi;
            newPdf.Profile = pdf.Profile;
        }
        private async Task<IList<UpgradeReport>> Upgrade4Outputs(ImageFlowContext context, ImageFlowVer4Context imageFlowVer4Context)
        {
            IList<UpgradeReport> upgradeReports = new List<UpgradeReport>();
            //remove all outpus
            var outputs = await context.Outputs.ToListAsync();
            context.Outputs.RemoveRange(outputs);
            try
            {
                await context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                upgradeReports.Add(new UpgradeReport(ex.Message, false));
                return upgradeReports;
            }
            // Each source output is loaded together with its order controller. Inside the loop the
            // target context is queried and saved once per output.
            var imageFlowOutputVer4 = imageFlowVer4Context.Outputs.Include(p => p.OrderController);
            foreach (var sourceOutput in imageFlowOutputVer4)
            {
                ImageFlowData65.Data.MinilabModel? minilabModel;
                // Any source model whose text contains "Order Controller", for example "Order
                // Controller 2", maps to the first target model whose name contains that text.
                // Other models need an exact name match, and an output with no match is skipped
                // without a report entry.
                if (sourceOutput.Model.Contains("Order Controller"))
                {
                    minilabModel = context.MinilabModels.FirstOrDefault(p => p.Name.Contains("Order Controller"));
                }
                else
                {
                    minilabModel = context.MinilabModels.FirstOrDefault(p => p.Name == sourceOutput.Model);
                }
                if (minilabModel == null)
                {
                    continue;
                }
                var minilabModelId = minilabModel.Id;
                // All outputs were deleted above, so this lookup can only find a row that was
                // added earlier in this loop under the same name.
                var output = await context.Outputs.Include(p => p.Printers).SingleOrDefaultAsync(p => p.Name == sourceOutput.Name);
                if (output == null)
                {
                    output = new ImageFlowData65.Data.Output();
                    context.Outputs.Add(output);
                    output.Name = sourceOutput.Name;
                }
                output.Id = sourceOutput.Id;
                // A null source folder leaves the target folder unchanged, which for a new output
                // is its default value.
                if (sourceOutput.Folder != null)
                {
                    output.Folder = sourceOutput.Folder;
                }
                output.IsEnabled = sourceOutput.Mode > 0;
                output.ReversePrint = sourceOutput.ReversePrint;

                output.MinilabModelId = minilabModelId;
                output.Id = sourceOutput.Id;
                output.Options = sourceOutput.OPTIONS;
                // Only a model of type S gets a printer and order controller settings. Two or more
                // printers are cleared and replaced by a single D3000 printer, while an output
                // that already has exactly one printer keeps it.
                if (minilabModel.Type == "S")
                {
                    if (output.Printers.Count() > 1)
                    {
                        output.Printers.Clear();
                    }
                    if ((!output.Printers.Any()))
                    {
                        AddOrderControllerPrinter(context, output);
                    }
                    // The source order controller is matched on the output Id, compared as text.
                    await UpgradeOrderController(context, output, await imageFlowVer4Context.OrderController.FirstOrDefaultAsync(p => p.OutputId.ToString() == output.Id.ToString()));
                }
                // A general failure marks only this output as failed and clears all tracked
                // changes. A concurrency failure is caught separately and adds no report entry.
                try
                {
                    await context.SaveChangesAsync();
                    upgradeReports.Add(new UpgradeReport(sourceOutput.Name, true));
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    foreach (var entry in ex.Entries)
                    {
                        var proposedValues = entry.CurrentValues;
                        var databaseValues = entry.GetDatabaseValues();
                    }
                }
                catch (Exception ex)
                {
                    context.ChangeTracker.Clear();
                    upgradeReports.Add(new UpgradeReport(sourceOutput.Name, false));
                }
            }
            return upgradeReports;
        }

        /// <summary>
        /// Reuses an SL-D3000 printer from the output's list, or creates one with a new Guid.
        /// Either way it is linked by OutputId and named D3000. A new printer is tracked through
        /// the context, not added to the output's list.
        /// </summary>
        private void AddOrderControllerPrinter(ImageFlowContext context, ImageFlowData65.Data.Output output)
        {
            var printer = output.Printers.FirstOrDefault(p => p.PrinterModel == "SL-D3000");
            if (printer == null)
            {
                printer = new ImageFlowData65.Data.Printer
                {
                    Id = Guid.NewGuid(),
                    PrinterModel = "SL-D3000"
                };
                context.Printers.Add(printer);
            }
            printer.OutputId = output.Id;
            printer.PrinterName = "D3000";
        }

        /// <summary>
        /// Existing target win printers are not deleted first, and each source row is added as a
        /// new row linked through the source Output_Id. An empty source gives a success report with
        /// an empty name. One save covers all rows, so a single bad row fails them all.
        /// </summary>
        private async Task<UpgradeReport> UpgradeWinPrinters(ImageFlowContext targetContext, ImageFlowVer4Context imageFlowSourceContext)
        {
            var allWinPrinters = await imageFlowSourceContext.WinPrinters.ToListAsync();
            if (!allWinPrinters.Any()) return new UpgradeReport(string.Empty, true);
            foreach (var winPrinter in allWinPrinters)
            {
                var newWinprinter = new ImageFlowData65.Data.WinPrinter();
                await targetContext.WinPrinters.AddAsync(newWinprinter);
                newWinprinter.OutputId = winPrinter.Output_Id;
                newWinprinter.PrinterName = winPrinter.PrinterName;
                newWinprinter.OrderPrintType = winPrinter.OrderPrintType;
                newWinprinter.PrintMode = winPrinter.PrintMode;
            }
            try
            {
                await targetContext.SaveChangesAsync();
                return new UpgradeReport("Win Printers", true);
            }
            catch (Exception ex)
            {
                return new UpgradeReport("Win Printers", false);
            }
        }

        /// <summary>
        /// Pages keep their source Id, and the source OutputId becomes the page's WinPrinterId. No
        /// target rows are removed first, and an empty source reports success with an empty name.
        /// All pages succeed or fail together in one save.
        /// </summary>
        private async Task<UpgradeReport> UpgradeWinPrinterPages(ImageFlowContext targetContext, ImageFlowVer4Context imageFlowSourceContext)
        {
            var allWinPrinterPages = await imageFlowSourceContext.WinPrinterPages.ToListAsync();
            if (!allWinPrinterPages.Any()) return new UpgradeReport(string.Empty, true);
            foreach (var winPrinterPage in allWinPrinterPages)
            {
                var newPage = new ImageFlowData65.Data.WinPrinterPage();
                await targetContext.WinPrinterPages.AddAsync(newPage);
                newPage.Id = winPrinterPage.Id;
                newPage.WinPrinterId = winPrinterPage.OutputId;
                newPage.DevModeBytes = winPrinterPage.DevMode;
                newPage.Name = winPrinterPage.Name;
                newPage.Schema = winPrinterPage.SchemaNumber;
            }
            try
            {
                await targetContext.SaveChangesAsync();
                return new UpgradeReport("Winprinter pages", true);
            }
            catch (Exception ex)
            {
                return new UpgradeReport("Winprinter pages", false);
            }
        }

        /// <summary>
        /// Updates the target order controller with the same output Id, or adds one, and copies its
        /// delay, filename mode, Id preset and order Id mode. A null source returns without
        /// changes.
        /// </summary>
        private async Task UpgradeOrderController(ImageFlowContext context, ImageFlowData65.Data.Output output, ImageFlowData4.OrderController? orderController)
        {
            if (orderController == null) return;
            var targetOrderController = await context.OrderControllers.FirstOrDefaultAsync(p =>p.OutputId ==orderController.OutputId);
            if (targetOrderController == null)
            {
                targetOrderController = new ImageFlowData65.Data.OrderController();
                await context.OrderControllers.AddAsync(targetOrderController);
                targetOrderController.OutputId = orderController.OutputId;
            }
            targetOrderController.Delay = orderController.Delay;
            targetOrderController.FilenameMode = orderController.FilenameMode;
            targetOrderController.IdPreset = orderController.IdPreset;
            targetOrderController.OrderIdMode = orderController.OrderIdMode;
        }

        /// <summary>
        /// Mappings are replaced as a whole. All target rows are deleted and saved first, and a
        /// failure there returns a failed "matching" report before anything is copied.
        /// </summary>
        private async Task<UpgradeReport> Upgrade4Channels(ImageFlowContext context, ImageFlowVer4Context imageFlowVer4Context)
        {
            var rows = await context.ChannelLookups.ToListAsync();
            context.ChannelLookups.RemoveRange(rows);
            try
            {
                await context.SaveChangesAsync();
            }
            catch(Exception ex)
            {
                return new UpgradeReport("matching", false);
            }

            var imageFlowChannelLookupVer4 = imageFlowVer4Context.ChannelLookup;
            foreach (var sourceLookup in imageFlowChannelLookupVer4)
            {
                var newChannelLookup = new ImageFlowData65.Data.ChannelLookup();
                await context.ChannelLookups.AddAsync(newChannelLookup);
                // Each row keeps its source Id along with the input and output Ids it refers to,
                // which is why this step runs after inputs and outputs.
                newChannelLookup.Id = sourceLookup.Id;
                newChannelLookup.OutputId = sourceLookup.Output_Id;
                newChannelLookup.BorderIn = sourceLookup.BorderIn;
                newChannelLookup.BorderOut = sourceLookup.BorderOut;
                newChannelLookup.ChannelIn = sourceLookup.ChannelIn;
                newChannelLookup.ChannelOut = sourceLookup.ChannelOut;
                newChannelLookup.InputId = sourceLookup.Input_Id;
                newChannelLookup.LengthIn = sourceLookup.LengthIn;
                newChannelLookup.LengthOut = sourceLookup.LengthOut;
                newChannelLookup.WidthIn = sourceLookup.WidthIn;
                newChannelLookup.WidthOut = sourceLookup.WidthOut;
                newChannelLookup.SurfaceIn = sourceLookup.SurfaceIn;
                newChannelLookup.SurfaceOut = sourceLookup.SurfaceOut;
            }
            // All mappings go in one save, so the step gives one success or one failure for the
            // whole table.
            try
            {
                await context.SaveChangesAsync();
                return new UpgradeReport("matching", true);
            }
            catch (Exception ex)
            {
                return new UpgradeReport("matching", false);
            }
        }

        /// <summary>
        /// Settings are matched by Id. An existing target row is updated, and a missing one is
        /// added with the source Id, with no rows deleted first.
        /// </summary>
        private async Task<UpgradeReport> Upgrade4Settings(ImageFlowContext context, ImageFlowVer4Context imageFlowVer4Context)
        {
            foreach (var sourceSetting in imageFlowVer4Context.Settings)
            {
                var setting = await context.Settings.SingleOrDefaultAsync(p => p.Id == sourceSetting.Id);
                if (setting == null)
                {
                    setting = new ImageFlowData65.Data.Setting();
                    setting.Id = sourceSetting.Id;
                    await context.Settings.AddAsync(setting);
                }
                setting.Value = sourceSetting.Value;
                setting.Setting1 = sourceSetting.Setting1;
                // A repeated name, or one added by an earlier run on this same instance, takes the
                // later value.
                SettingsDictionary[sourceSetting.Setting1] = sourceSetting.Value;
            }
            // The dictionary is filled before this save runs, so it holds the source values even
            // when the save fails and the report says so.
            try
            {
                await context.SaveChangesAsync();
                return new UpgradeReport("Settings", true);
            }
            catch (Exception ex)
            {
                return new UpgradeReport("Settings", false);
            }
        }
    }
}

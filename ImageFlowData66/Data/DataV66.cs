/*
 * Reads and writes minilab inputs, outputs, printers, order controllers and minilab model rows,
 * opening a new ImageFlowContext for each call. The Add, Rename and Set methods await lockerSlim
 * before any database work. They release it in a finally block, so early returns and exceptions
 * still free it. AddOutput and AddInputAsync look up a MinilabModel by type, create the main row
 * with a fresh Guid, stage dependent rows keyed by that Guid, and save everything in one explicit
 * transaction. GetMinilabModelsAsync adds any missing built-in model types before filtering by
 * mode, and lookups by name expect at most one matching row.
 */
using IfCommonData.Minilabs;
using IfCommonData;
using Microsoft.EntityFrameworkCore;
using ServiceReferences;
using System.Data;
using System.Linq;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IImageflowData
    {
        /// <summary>
        /// Reports whether any Input or Output row exists. It returns true as soon as the first
        /// query finds one, so the Outputs table is only queried when Inputs is empty.
        /// </summary>
        public async Task<bool> IsUsed()
        {
            await using var imageFlowBasicEntities = new ImageFlowContext();
            if (await imageFlowBasicEntities.Inputs.AnyAsync())
                return true;
            if (await imageFlowBasicEntities.Outputs.AnyAsync())
                return true;

            return false;
        }

        /// <summary>
        /// Creates an Output for the model with type "S", plus its printers and order controllers.
        /// It returns a MinilabOutput describing the new output, or null when saving fails and the
        /// transaction is rolled back.
        /// </summary>
        public async Task<MinilabOutput?> AddOutput(string pcName, PcType pctype, int printCount,
            IList<PrinterItem> printerItems, IList<OrderControllerItem> orderControllerItems)
        {
            // Held until the finally below, which also runs when the "Invalid item" exception
            // leaves the method because no "S" model exists.
            await lockerSlim.WaitAsync();
            try
            {
                using var imageFlowContext = new ImageFlowContext();
                // SingleOrDefaultAsync throws if more than one model row has type "S", which also
                // leaves the method by exception.
                var model = await imageFlowContext.MinilabModels.SingleOrDefaultAsync(p => p.Type == "S");
                if (model == null)
                    throw new Exception("Invalid item");

                using var transaction = await imageFlowContext.Database.BeginTransactionAsync();

                // pcName fills both Name and PcName. The Guid is set here so AddPrinters can key
                // the printers to it before anything is saved.
                var output = new Output()
                {
                    MinilabModelId = model.Id,
                    IsEnabled = true,
                    Name = pcName,
                    PrintCount = printCount,
                    PcName = pcName,
                    Id = Guid.NewGuid()
                };

                imageFlowContext.Outputs.Add(output);
                // Exceptions from these lookups happen outside the inner try, so they skip the
                // explicit rollback and reach the caller, with the transaction disposed
                // uncommitted.
                await AddPrinters(imageFlowContext, printerItems, output.Id);
                await AddOrderControllers(imageFlowContext, orderControllerItems);
                try
                {
                    // Staged rows are written only here, so the Output, its printers and the order
                    // controllers are saved together or rolled back together.
                    await imageFlowContext.SaveChangesAsync();
                    await transaction.CommitAsync();
                    return new MinilabOutput()
                    {
                        IsEnabled = output.IsEnabled,
                        IsOutput = true,
                        MinilabModelId = model.Id,
                        MinilabName = output.Name,
                        MinilabType = model.Type,
                        Prints = output.PrintCount,
                        OutputId = output.Id,
                        Name = output.Name,
                        PcName = output.PcName
                    };
                }
                catch (Exception)
                {
                    // After the rollback the exception is swallowed and control falls through to
                    // the null return below.
                    await transaction.RollbackAsync();
                }
            }
            finally
            {
                lockerSlim.Release();
            }

            return null;
        }

        /// <summary>
        /// Stages a Printer for each item whose PrinterName is not already stored, using the item's
        /// own Id and pointing it at outputId. Items with a known name are skipped without touching
        /// the existing row. Nothing is saved here; the caller's SaveChangesAsync does that.
        /// </summary>
        private async Task AddPrinters(ImageFlowContext imageFlowContext, IList<PrinterItem> printerItems, Guid outputId)
        {
            foreach (var printerItem in printerItems)
            {
                // Throws if two stored printers already share this name.
                if (null == await imageFlowContext.Printers.SingleOrDefaultAsync(p => p.PrinterName == printerItem.PrinterName))
                {
                    imageFlowContext.Printers.Add(new Printer()
                    {
                        Id = printerItem.Id,
                        PrinterModel = printerItem.PrinterModel,
                        PrinterName = printerItem.PrinterName,
                        OutputId = outputId
                    });
                }
            }
        }

        /// <summary>
        /// Upsert keyed on outputId: if the output has no printer, a new one with a fresh Guid is
        /// staged; otherwise the tracked printer's name and model are overwritten. More than one
        /// printer for the output makes SingleOrDefaultAsync throw, and the change only reaches the
        /// database when the caller saves.
        /// </summary>
        private async Task AddUpdateSinglePrinter(ImageFlowContext imageFlowContext, string printerModel, string printerName, Guid outputId)
        {
            var printer = await imageFlowContext.Printers.SingleOrDefaultAsync(p => p.OutputId == outputId);
            if (printer == null)
            {
                imageFlowContext.Printers.Add(new Printer()
                {
                    Id = Guid.NewGuid(),
                    PrinterModel = printerModel,
                    PrinterName = printerName,
                    OutputId = outputId
                });
                return;
            }

            printer.PrinterName = printerName;
            printer.PrinterModel = printerModel;
        }

        /// <summary>
        /// Stages an OrderController for each item unless one with the same OutputId is already
        /// stored. The OutputId is taken from each item as given; it is not set to the id of the
        /// Output that AddOutput creates.
        /// </summary>
        private async Task AddOrderControllers(ImageFlowContext imageFlowContext, IList<OrderControllerItem> orderControllerItems)
        {
            foreach (var printerItem in orderControllerItems)
            {
                if (null == await imageFlowContext.OrderControllers.SingleOrDefaultAsync(p => p.OutputId == printerItem.OutputId))
                {
                    await imageFlowContext.OrderControllers.AddAsync(new OrderController()
                    {
                        OutputId = printerItem.OutputId,
                        Delay = printerItem.Delay,
                        FilenameMode = printerItem.FilenameMode,
                        OrderIdMode = printerItem.OrderIdMode,
                        IdPreset = printerItem.IdPreset
                    });
                }
            }
        }

        /// <summary>
        /// Creates an Input for the model with the given type and returns the new Guid, or null if
        /// saving fails. A type with no model row throws "Invalid item" after the lock is released.
        /// </summary>
        public async Task<Guid?> AddInputAsync(string type,
            string name, string folder)
        {
            await lockerSlim.WaitAsync();
            try
            {
                using var imageFlowContext = new ImageFlowContext();
                // Example: type "Z" finds the hotfolder model, while a type with no model row
                // leaves model null.
                var model = await imageFlowContext.MinilabModels.Where(p => p.Type == type).SingleOrDefaultAsync();
                if (model == null )
                    throw new Exception("Invalid item");

                using var transaction = await imageFlowContext.Database.BeginTransactionAsync();

                var input = new Input
                {
                    MinilabModelId = model.Id,
                    Name = name,
                    Folder = folder,
                    IsEnabled = true,
                    Id = Guid.NewGuid(),
                };

                imageFlowContext.Inputs.Add(input);
                // Types "H", "Z", "Y", "F" and "A" each need a settings row keyed by the same id as the
                // input. Any other known type gets only the Input row.
                switch (type)
                {
                    case "H":
                        var nHotFolder = new NHotFolder();
                        nHotFolder.InputId = input.Id;
                        imageFlowContext.NHotFolders.Add(nHotFolder);
                        break;
                    case "Z":
                        var hotFolder = new HotFolder();
                        hotFolder.InputId = input.Id;
                        // Both the hotfolder and hotfolder-size rows start with WaitTime 10; the
                        // other settings rows keep their defaults apart from InputId.
                        hotFolder.WaitTime = 10;
                        imageFlowContext.HotFolders.Add(hotFolder);
                        break;
                    case "F":
                        var fujiC8Input = new FujiC8Input();
                        fujiC8Input.InputId = input.Id;
                        imageFlowContext.FujiC8Inputs.Add(fujiC8Input);
                        break;
                    case "Y":
                        imageFlowContext.HotFolderSizes.Add(new HotFolderSize { InputId = input.Id, WaitTime = 10 });
                        break;
                    case "A":
                        var pdf = new Pdf();
                        pdf.InputId = input.Id;
                        // Profile starts as an empty string.
                        pdf.Profile = string.Empty;
                        imageFlowContext.Pdfs.Add(pdf);
                        break;
                }

                try
                {
                    // The Input and its settings row are saved in one call inside the transaction,
                    // so neither is kept without the other.
                    await imageFlowContext.SaveChangesAsync();
                    await transaction.CommitAsync();
                    return input.Id;
                }
                catch (Exception)
                {
                    await transaction.RollbackAsync();
                    return null;
                }
            }
            finally
            {
                lockerSlim.Release();
            }
        }
        /// <summary>
        /// Renames an input (isInput true) or an output, matched by exact name. It returns false
        /// when the names are equal, newName is blank, newName is already used by any input or
        /// output, no row has the old name, or an exception occurs. It returns true only after the
        /// save succeeds.
        /// </summary>
        public async Task<bool> RenameMinilabAsync(bool isInput,
            string name, string newName)
        {
            if (name == newName)
            {
                return false;
            }
            // Example: newName "   " fails here. Both checks run before the lock is awaited, so
            // they return without touching it.
            if (string.IsNullOrWhiteSpace(newName))
            {
                return false;
            }
            await lockerSlim.WaitAsync();
            try
            {
                using var imageFlowBasicEntities = new ImageFlowContext();

                // Prove de naam niet bestaat
                if (imageFlowBasicEntities.Inputs.Where(p => p.Name == newName).Any())
                {
                    return false;
                }
                // The check spans both tables, so an input cannot take an output's name and vice
                // versa.
                if (imageFlowBasicEntities.Outputs.Where(p => p.Name == newName).Any())
                {
                    return false;
                }

                if (isInput)
                {
                    // More than one row with the old name makes this throw, and the catch turns
                    // that into false.
                    var input = await imageFlowBasicEntities.Inputs.Where(p => p.Name == name).SingleOrDefaultAsync();
                    if (input == null)
                    {
                        return false;
                    }
                    input.Name = newName;
                }
                else
                {
                    var output = await imageFlowBasicEntities.Outputs.Where(p => p.Name == name).SingleOrDefaultAsync();
                    if (output == null)
                    {
                        return false;
                    }
                    output.Name = newName;
                }
                await imageFlowBasicEntities.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                lockerSlim.Release();
            }
        }
        /// <summary>
        /// Returns the folder of the input with this name, or null if none exists. More than one
        /// match throws.
        /// </summary>
        public async Task<string?> GetInputFolderAsync(string name)
        {
            await using var imageFlowBasicEntities = new ImageFlowContext();
            var result = await imageFlowBasicEntities.Inputs.Where(p => p.Name == name).SingleOrDefaultAsync();
            return result?.Folder;
        }

        /// <summary>
        /// The same lookup, by primary key.
        /// </summary>
        public async Task<string?> GetInputFolderAsync(Guid id)
        {
            await using var imageFlowBasicEntities = new ImageFlowContext();
            var result = await imageFlowBasicEntities.Inputs.Where(p => p.Id == id).SingleOrDefaultAsync();
            return result?.Folder;
        }

        /// <summary>
        /// Returns (true, empty string) on success. Otherwise it returns false with one of three
        /// messages: the name of the input already using the folder, "Not found", or the
        /// exception's message.
        /// </summary>
        public async Task<(bool, string)> SetInputFolderAsync(Guid id, string folder)
        {
            await lockerSlim.WaitAsync();
            try
            {
                await using var imageFlowBasicEntities = new ImageFlowContext();

                // The check covers every input, including the one with this id, so passing its
                // current folder also produces the in-use message.
                var duplicate = await imageFlowBasicEntities.Inputs.Where(p => p.Folder == folder).FirstOrDefaultAsync();
                if (duplicate != null)
                {
                    return (false, "Folder is already in use by " + duplicate.Name);
                }
                var result = await imageFlowBasicEntities.Inputs.Where(p => p.Id == id).SingleOrDefaultAsync();
                if (result == null)
                {
                    return (false, "Not found");
                }
                result.Folder = folder;
                await imageFlowBasicEntities.SaveChangesAsync();
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
            finally
            {
                lockerSlim.Release();
            }
        }
        /// <summary>
        /// Sets IsEnabled on the first output with this name; inputs are not searched. It returns
        /// false if none matches or saving throws, and true without saving when the flag already
        /// has that value.
        /// </summary>
        public async Task<bool> SetIsEnabledAsync(string name, bool mode)
        {
            await lockerSlim.WaitAsync();
            try
            {
                await using var imageFlowContext = new ImageFlowContext();
                var item = await imageFlowContext.Outputs.FirstOrDefaultAsync(p => p.Name == name);
                if (item == null)
                {
                    return false;
                }
                if (item.IsEnabled == mode)
                {
                    return true;
                }
                item.IsEnabled = mode;
                await imageFlowContext.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                lockerSlim.Release();
            }
        }

        /// <summary>
        /// Gives a three-way result: false when no output has this id, true when the folder is
        /// unchanged or was saved, and null when an exception is caught.
        /// </summary>
        public async Task<bool?> SetOutputFolderAsync(Guid id, string folder)
        {
            await lockerSlim.WaitAsync();
            try
            {
                using var imageFlowBasicEntities = new ImageFlowContext();
                var output = await imageFlowBasicEntities.Outputs.Where(p => p.Id == id).SingleOrDefaultAsync();
                if (output == null)
                {
                    return false;
                }
                // The comparison ignores case. Example: with "D:\Out" stored, passing "d:\out"
                // returns true and the stored casing stays as it is.
                if (output.Folder.Equals(folder, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                output.Folder = folder;
                await imageFlowBasicEntities.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
            }
            finally
            {
                lockerSlim.Release();
            }

            return null;
        }

        /// <summary>
        /// Fixed ids passed to AddMinilabModel when a built-in model type is missing. Each read
        /// parses the string again.
        /// </summary>
        private static Guid ModelDpofId { get { return Guid.Parse("e7573efe-6e08-4a32-ad06-03779d9db71a"); } }

        private static Guid ModelWinprinterId { get { return Guid.Parse("6B7975AB-0184-4F70-B25E-0754F93F9477"); } }

        private static Guid ModelSurelabId { get { return Guid.Parse("AC32520C-278E-4AF9-B178-10B9111B3099"); } }

        private static Guid ModelHotfolderId { get { return Guid.Parse("21CAB4B0-82B0-406F-ABBC-952A097CDE2F"); } }

        private static Guid ModelHotfolderSizeId { get { return Guid.Parse("7395290C-6DA3-42F2-BBA1-D5EBF40303A1"); } }

        private static Guid ModelXmlId { get { return Guid.Parse("E23A9717-FE9C-4824-A36B-20D2AA798FA2"); } }

        private static Guid ModelNhfId { get { return Guid.Parse("94B4D659-596A-4A91-B3B1-678BD176BC0C"); } }
        private static Guid ModelSldId { get { return Guid.Parse("09070DCE-47A4-437D-AEE3-134A3190E0F8"); } }
        private static Guid ModelPdfId { get { return Guid.Parse("DC6430C7-3682-4E63-9A96-84FC24BFBA7F"); } }
        private static Guid ModelC8Id { get { return Guid.Parse("F85D66B2-FE42-410C-B269-7BBA2B2C507B"); } }

        /// <summary>
        /// Ensures each of ten built-in model types (S, W, Z, Y, M, H, 7, A, D, F) exists, and
        /// re-reads the models if any were added. It then returns only those with Mode 2 when
        /// output is true, or Mode 1 otherwise, copied into Id, Name and Type. Models with any
        /// other Mode are never returned.
        /// </summary>
        public async Task<IList<IfCommonData.Minilabs.MinilabModel>> GetMinilabModelsAsync(bool output)
        {
            var minilabs = await GetMinilabModelsAsync();
            var toAdd = false;

            try
            {
                // Each check uses the list read before any additions, so a type is added only if
                // it was absent at the start of the call.
                if (!minilabs.Where(p => p.Type == "S").Any())
                {
                    await AddMinilabModel(ModelSurelabId, "Surelab Order Controller", "S", "o*", 2);
                    toAdd = true;
                }
                if (!minilabs.Where(p => p.Type == "W").Any())
                {
                    await AddMinilabModel(ModelWinprinterId, "Windows Printer", "W", "*.i", 2);
                    toAdd = true;
                }

                if (!minilabs.Where(p => p.Type == "Z").Any())
                {
                    await AddMinilabModel(ModelHotfolderId, "Hotfolder", "Z", "*.*", 1);
                    toAdd = true;
                }
                if (!minilabs.Where(p => p.Type == "Y").Any())
                {
                    await AddMinilabModel(ModelHotfolderSizeId, "Hotfolder Size", "Y", "*.*", 1);
                    toAdd = true;
                }
                if (!minilabs.Where(p => p.Type == "M").Any())
                {
                    await AddMinilabModel(ModelXmlId, "ImageflowXML", "M", "*.", 1);
                    toAdd = true;
                }
                if (!minilabs.Where(p => p.Type == "H").Any())
                {
                    await AddMinilabModel(ModelNhfId, "Noritsu Hot Folder", "H", "*.r", 1);
                    toAdd = true;
                }
                if (!minilabs.Where(p => p.Type == "7").Any())
                {
                    await AddMinilabModel(ModelSldId, "SLD Controller", "7", "*.*", 2);
                    toAdd = true;
                }
                if (!minilabs.Where(p => p.Type == "A").Any())
                {
                    await AddMinilabModel(ModelPdfId, "Pdf", "A", "*.pdf", 1);
                    toAdd = true;
                }
                if (!minilabs.Where(p => p.Type == "D").Any())
                {
                    await AddMinilabModel(ModelDpofId, "Noritsu Net Terminal mode", "D", "o*", 2);
                    toAdd = true;
                }
                if (!minilabs.Where(p => p.Type == "F").Any())
                {
                    await AddMinilabModel(ModelC8Id, "FujiC8", "F", "end.txt", 1);
                    toAdd = true;
                }

                // Reloads so that newly added models reach the filter below. An empty starting
                // list also sets toAdd, since every type is then missing.
                if (!minilabs.Any() || toAdd)
                {
                    minilabs = await GetMinilabModelsAsync();
                }
            }
            catch (Exception)
            {
                throw;
            }

            var result = new List<IfCommonData.Minilabs.MinilabModel>();
            if (output)
            {
                minilabs = minilabs.Where(p => p.Mode == 2).ToArray();
            }
            else
            {
                minilabs = minilabs.Where(p => p.Mode == 1).ToArray();
            }
            foreach (var item in minilabs)
            {
                result.Add(new IfCommonData.Minilabs.MinilabModel()
                {
                    Id = item.Id,
                    Name = item.Name,
                    Type = item.Type
                });
            }
            return result;
        }

        /// <summary>
        /// Copies the results of GetOutputsAsync into a new List.
        /// </summary>
        public async Task<IList<MinilabOutput>> Outputs()
        {
            var outputs = await GetOutputsAsync();
            var list = new List<MinilabOutput>();
            foreach (var output in outputs)
            {
                list.Add(output);
            }
            return list;
        }

        public async Task<MinilabOutput?> GetMinilabOutput(Guid id)
        {
            await using var imageFlowBasicEntities = new ImageFlowContext();
            // The mapping below reads MinilabModel.Type and the Printers collection, so both are
            // loaded with the output in this one query.
            var output = await imageFlowBasicEntities.Outputs.Include(p => p.Printers).Include(p => p.MinilabModel).SingleOrDefaultAsync(p => p.Id == id);
            if (output == null)
            {
                return null;
            }
            return GetMinilabOutput(output);
        }

        /// <summary>
        /// Returns the output's name and enabled flag as a named tuple, or null when the id is
        /// unknown.
        /// </summary>
        public async Task<(string name, bool enabled)?> GetOutputNameEnabled(Guid id)
        {
            using var imageFlowBasicEntities = new ImageFlowContext();
            var output = await imageFlowBasicEntities.Outputs.SingleOrDefaultAsync(p => p.Id == id);
            return output == null ? null : (name: output.Name, enabled: output.IsEnabled);
        }

        /// <summary>
        /// Maps an Output, with its model and printers loaded, to a MinilabOutput. A null
        /// PrintCount becomes 0, and result is passed to each MinilabPrinter constructor along with
        /// the output's name.
        /// </summary>
        private MinilabOutput GetMinilabOutput(Output output)
        {
            var result = new MinilabOutput()
            {
                MinilabId = output.Id,
                IsOutput = true,
                Folder = output.Folder,
                MinilabName = output.Name,
                PcName = output.PcName,
                MinilabType = output.MinilabModel.Type,
                Prints = output.PrintCount.GetValueOrDefault(),
                IsEnabled = output.IsEnabled,
                Name = output.Name
            };
            foreach (var item in output.Printers)
            {
                result.Printers.Add(new MinilabPrinter(result)
                {
                    MinilabId = item.Id,
                    PrinterName = item.PrinterName,
                    MinilabName = output.Name
                });
            }
            return result;
        }

        public async Task<IList<MinilabInput>> Inputs()
        {
            return await GetInputsAsync();
        }

        /// <summary>
        /// Returns the stored PrintCount of the output with this name. It returns null if no output
        /// matches or its count is null, and more than one match throws.
        /// </summary>
        public int? GetTotalPrintCount(string minilabName)
        {
            using var imageFlowBasicEntities = new ImageFlowContext();
            var output = imageFlowBasicEntities.Outputs.Where(p => p.Name == minilabName).SingleOrDefault(p => p.Name == minilabName);
            return output == null ? null : output.PrintCount;
        }
        /// <summary>
        /// Sums PrintCount across all outputs in memory, skipping null counts. Example: counts 5,
        /// null and 3 give 8, and no outputs give 0.
        /// </summary>
        public int? GetTotalPrintCount()
        {
            using var imageFlowBasicEntities = new ImageFlowContext();
            return (imageFlowBasicEntities.Outputs.Select(p => p.PrintCount).ToList().Sum());
        }

        /// <summary>
        /// Overwrites the PrintCount of the first output with this name and returns the new count.
        /// It returns 0 when no output matches, so a result of 0 does not tell the two cases apart.
        /// Unlike the Set methods, it does not await lockerSlim.
        /// </summary>
        public async Task<int> ChangePrintCountAsync(string minilabname, int count)
        {
            await using var imageFlowBasicEntities = new ImageFlowContext();
            var output = await imageFlowBasicEntities.Outputs.Where(p => p.Name == minilabname).FirstOrDefaultAsync();
            if (output != null)
            {
                output.PrintCount = count;
                await imageFlowBasicEntities.SaveChangesAsync();
                // count is an int, so after the assignment PrintCount is non-null and this branch
                // returns it.
                if (output.PrintCount != null)
                {
                    return output.PrintCount.Value;
                }
            }
            return 0;
        }
    }
}

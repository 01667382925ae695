/*
 * Reads and writes the database records behind FujiC8 inputs, and holds helpers that find or
 * create inputs, outputs and minilab models and build order controller, SLD and DPOF output
 * records. Each public method opens its own ImageFlowContext, looks records up by Guid and maps
 * between the stored Input and FujiC8Input rows and the FujiC8Settings shape. The private GetInput
 * and GetOutput helpers work on a context the caller passes in and only add new entities to it, so
 * nothing they create is written until that caller saves. ArchiveMode is a nullable byte;
 * GetFujiC8ParseSettings reads a value of 1 as delete after success. The static lock, semaphores
 * and lookup cache are shared by every instance in the process.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using IfCommonData.Matching;
using IfCommonData.Sld;
using IfCommonData.WinPrinter;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data;

/// <summary>
/// Supplies methods that the client can use to access an ImageFlow database
/// </summary>
public partial class DataV66 : IImageflowData
{
    /// <summary>
    /// Static, so this single lock object is shared by every DataV66 instance.
    /// </summary>
    private static readonly object DbLocker = new();

    /// <summary>
    /// Gets the settings for a FujiC8
    /// </summary>
    /// <param name="id">Input Id</param>
    /// <exception cref="Exception"></exception>
    public async Task<(bool deleteOnSuccess, string orderHeader)> GetFujiC8ParseSettings(Guid id)
    {
        try
        {
            using var imageFlowBasicEntities = new ImageFlowContext();
            // Include loads the related Input row in the same query, which the return statement
            // reads for ArchiveMode.
            var input = await imageFlowBasicEntities.FujiC8Inputs
                .Include(p => p.Input)
                .FirstOrDefaultAsync(p => p.InputId == id);
            if (input == null)
            {
                // A missing input is not an error here; the caller gets no delete and an empty
                // order header.
                return (false, "");
            }

            // Only an ArchiveMode of exactly 1 sets deleteOnSuccess; 0, null or any other value
            // gives false. The order header is returned as stored, and the null-forgiving operator
            // only silences the compiler.
            return (input.Input.ArchiveMode is 1, input.OrderHeader!);
        }
        catch (Exception e)
        {
            // Any failure is rethrown wrapped, with the original exception kept as the inner
            // exception.
            throw new Exception("Error while accessing database", e);
        }
    }

    /// <summary>
    /// Gets the settings for a FujiC8
    /// </summary>
    /// <param name="id">Input Id</param>
    /// <exception cref="NullReferenceException"></exception>
    public async Task<FujiC8Settings?> GetFujiC8Settings(Guid id)
    {
        var fujiC8Settings = new FujiC8Settings();
        // Created outside the try so the finally block disposes it whether or not a lookup throws.
        var imageFlowBasicEntities = new ImageFlowContext();
        try
        {
            // The Input row is checked first so the two missing cases raise different messages.
            var input = await imageFlowBasicEntities.Inputs
                .FirstOrDefaultAsync(p => p.Id == id);
            if (input == null)
            {
                throw new NullReferenceException("No such input exists");
            }

            var fujiC8Input = await imageFlowBasicEntities.FujiC8Inputs
                .FirstOrDefaultAsync(p => p.InputId == id);
            if (fujiC8Input == null)
            {
                throw new NullReferenceException("No such input setting exists");
            }

            fujiC8Settings.Id = id;
            fujiC8Settings.Name = fujiC8Input.Input.Name;
            fujiC8Settings.Folder = fujiC8Input.Input.Folder;

            // Both 0 and a null ArchiveMode mean Archive; any other stored value means
            // ArchiveAndDelete, the names the settings screen saves as 0 and 1.
            fujiC8Settings.Delete = fujiC8Input.Input.ArchiveMode is 0 or null
                ? DeleteMode.Archive
                : DeleteMode.ArchiveAndDelete;
            // Only a null stored header falls back to "J"; an empty string is kept as it is.
            fujiC8Settings.OrderHeader = fujiC8Input.OrderHeader ?? "J";

            return fujiC8Settings;
        }
        finally
        {
            await imageFlowBasicEntities.DisposeAsync();
        }
    }

    private static async Task<Input> GetInput(
        ImageFlowContext imageFlowContext,
        Guid id,
        string mlType,
        string name,
        string folder,
        int? options,
        byte? deleteMode,
        string? archiveFolder)
    {
        // SingleOrDefaultAsync throws if more than one row has this id instead of picking one.
        var input = await imageFlowContext.Inputs
            .SingleOrDefaultAsync(p => p.Id == id);

        // An existing input is returned untouched; the name, folder, options and archive values
        // passed in are used only for a new record.
        if (input == null)
        {
            // The model is resolved first, so an unknown mlType throws before anything is added to
            // the context.
            var (modelId, _) = await GetMinilabModel(imageFlowContext, mlType);

            input = new Input();
            // The new input is only tracked by the context; it reaches the database when the
            // caller saves.
            imageFlowContext.Inputs.Add(input);
            input.Id = id;
            input.MinilabModelId = modelId;
            input.Options = options;
            input.Folder = folder;
            input.ArchiveMode = deleteMode;
            input.ArchiveFolder = archiveFolder;
            input.Name = name;
            input.IsEnabled = true;
        }

        return input;
    }

    private static async Task<Output> GetOutput(
        ImageFlowContext imageFlowContext,
        Guid id,
        string mlType,
        string name,
        string pcName,
        string folder,
        int? options,
        IList<Printer> printers)
    {
        var output = await imageFlowContext.Outputs
            .SingleOrDefaultAsync(p => p.Id == id);

        // As with GetInput, an existing output is returned as stored and the other arguments are
        // ignored.
        if (output == null)
        {
            var (modelId, _) = await GetMinilabModel(imageFlowContext, mlType);

            output = new Output();
            imageFlowContext.Outputs.Add(output);
            output.Id = id;
            output.MinilabModelId = modelId;
            output.PcName = pcName;
            output.Options = options;
            output.Folder = folder;
            // New outputs always start with ReversePrint 0 and enabled.
            output.ReversePrint = 0;
            output.Name = name;
            output.IsEnabled = true;

            // Each printer is pointed at the new output's id before being attached, so it is
            // stored with the output when the caller saves.
            foreach (var printer in printers)
            {
                printer.OutputId = id;
                output.Printers.Add(printer);
            }
        }

        return output;
    }

    private static async Task<(Guid id, string name)> GetMinilabModel(ImageFlowContext imageFlowContext, string mlType)
    {
        // Models are matched by Type, not Name; two models sharing a type make
        // SingleOrDefaultAsync throw.
        var minilabModel = await imageFlowContext.MinilabModels
            .SingleOrDefaultAsync(p => p.Type == mlType);

        if (minilabModel == null)
        {
            throw new NullReferenceException("Invalid minilab model");
        }

        return (minilabModel.Id, minilabModel.Name);
    }

    /// <summary>
    /// Adds or updates a FujiC8 input record.
    /// </summary>
    public async Task<Guid> AddFujiC8SettingsAsync(Guid id, FujiC8Settings fujiC8Settings)
    {
        var imageFlowContext = new ImageFlowContext();
        try
        {
            // Resolved before the lookup so that a missing "F" model fails the call even
            // when only an update is needed.
            var (modelId, _) = await GetMinilabModel(imageFlowContext, "F");

            // Include is needed because the update branch writes through fujiC8Input.Input.
            var fujiC8Input = await imageFlowContext.FujiC8Inputs
                .Include(p => p.Input)
                .SingleOrDefaultAsync(p => p.InputId == id);

            if (fujiC8Input == null)
            {
                // New inputs get Options 0 and are enabled. ArchiveMode is 0 for DeleteMode.Keep
                // and 1 for any other mode.
                var input = new Input
                {
                    Id = id,
                    MinilabModelId = modelId,
                    Options = 0,
                    Folder = fujiC8Settings.Folder,
                    ArchiveMode = fujiC8Settings.Delete is DeleteMode.Keep ? 0 : (byte?)1,
                    Name = fujiC8Settings.Name,
                    IsEnabled = true
                };

                imageFlowContext.Inputs.Add(input);

                fujiC8Input = new FujiC8Input
                {
                    InputId = id,
                    OrderHeader = fujiC8Settings.OrderHeader
                };

                // Both rows are added to one context, so the single SaveChangesAsync below writes
                // them together.
                imageFlowContext.FujiC8Inputs.Add(fujiC8Input);
            }
            else
            {
                fujiC8Input.OrderHeader = fujiC8Settings.OrderHeader;
                fujiC8Input.Input.Name = fujiC8Settings.Name;
                fujiC8Input.Input.Folder = fujiC8Settings.Folder;
                // Same mapping as the insert branch: only Keep stores 0.
                fujiC8Input.Input.ArchiveMode = fujiC8Settings.Delete == DeleteMode.Keep ? 0 : (byte?)1;
            }

            await imageFlowContext.SaveChangesAsync();
            // Returns the id passed in, for new and existing records alike.
            return fujiC8Input.InputId;
        }
        catch (Exception exception)
        {
            // This also wraps the NullReferenceException from a missing "F" model.
            throw new Exception("Error saving settings", exception);
        }
        finally
        {
            await imageFlowContext.DisposeAsync();
        }
    }

    /// <summary>
    /// Updates a FujiC8 settings.
    /// </summary>
    public async Task<bool> SetFujiC8SettingsAsync(Guid id, FujiC8Settings fujiC8Settings)
    {
        using var imageFlowBasicEntities = new ImageFlowContext();

        var fujiC8Input = await imageFlowBasicEntities.FujiC8Inputs
            .Include(p => p.Input)
            .SingleOrDefaultAsync(p => p.InputId == id);

        // No record is created when none exists; the caller just gets false.
        if (fujiC8Input == null)
        {
            return false;
        }

        fujiC8Input.InputId = id;
        fujiC8Input.Input.Name = fujiC8Settings.Name;
        fujiC8Input.Input.Folder = fujiC8Settings.Folder;
        // Both Keep and Archive store 0; any other mode stores 1.
        fujiC8Input.Input.ArchiveMode = (fujiC8Settings.Delete is DeleteMode.Keep or DeleteMode.Archive ? 0 : (byte?)1);
        fujiC8Input.OrderHeader = fujiC8Settings.OrderHeader;
        // Only the save is guarded; an error in the lookup above still propagates to the caller.
        try
        {
            await imageFlowBasicEntities.SaveChangesAsync();
            return true;
        }
        catch (Exception)
        {
            // Save failures come back as false and the exception is dropped.
            return false;
        }
    }

    private async Task<IList<MinilabModel>> GetMinilabModelsAsync()
    {
        using var imageFlowBasicEntities = new ImageFlowContext();
        // ToArrayAsync loads all models before the context is disposed, so the returned list stays
        // usable afterward.
        return await imageFlowBasicEntities.MinilabModels.ToArrayAsync();
    }

    private bool ClearMinilabModels()
    {
        using var imageFlowBasicEntities = new ImageFlowContext();
        // The query is not run here; RemoveRange enumerates it, loading every model so each can be
        // marked deleted.
        var items = imageFlowBasicEntities.MinilabModels.Select(p => p);
        imageFlowBasicEntities.MinilabModels.RemoveRange(items);

        try
        {
            imageFlowBasicEntities.SaveChanges();
            return true;
        }
        catch (Exception e)
        {
            // A failure is written to the console and rethrown, so this method never returns
            // false.
            Console.WriteLine(e);
            throw;
        }
    }

    private async Task<bool> AddMinilabModel(Guid id, string name, string type, string folderFilter, byte mode)
    {
        try
        {
            using var imageFlowBasicEntities = new ImageFlowContext();
            // Duplicates are detected by Name only; an existing name means nothing is added and
            // the call still reports true.
            var exists = await imageFlowBasicEntities.MinilabModels.Where(p => p.Name == name).AnyAsync();
            if (exists)
            {
                return true;
            }

            var minilabModel = new MinilabModel
            {
                Id = id,
                Name = name,
                Type = type,
                FolderFilter = folderFilter,
                Mode = mode
            };

            imageFlowBasicEntities.MinilabModels.Add(minilabModel);

            await imageFlowBasicEntities.SaveChangesAsync();
            return true;
        }
        catch (Exception)
        {
            // Any error, such as a clash on the id, is reported as false.
            return false;
        }
    }

    /// <summary>
    /// Both semaphores start with one free slot and a maximum of one, so each admits one holder at
    /// a time across all instances.
    /// </summary>
    private static SemaphoreSlim lockerSlim = new ( 1, 1 );
    private static SemaphoreSlim lookupSemaphoreSlim = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Static and internal, so one cache list is shared by every instance and reachable from other
    /// types in this assembly.
    /// </summary>
    internal static List<MatchChannelLookupBase> CachedLookups = new();

    /// <summary>
    /// Copies only the delay, preset and the two mode bytes; Monitor and HasUpper keep their
    /// defaults.
    /// </summary>
    private static OrderController CreateOrderController(Guid outputId, OrderControllerItem item)
    {
        return new OrderController
        {
            OutputId = outputId,
            Delay = item.Delay,
            IdPreset = item.IdPreset,
            FilenameMode = item.FilenameMode,
            OrderIdMode = item.OrderIdMode
        };
    }

    /// <summary>
    /// The settings' FilenameMode and OrderIdMode are narrowed to byte for storage.
    /// </summary>
    private static OrderController CreateOrderController(Guid outputId, ref SurelabSettings surelabSettings)
    {
        return new OrderController
        {
            OutputId = outputId,
            Monitor = surelabSettings.Monitor,
            Delay = surelabSettings.Delay,
            IdPreset = surelabSettings.IdPreset,
            HasUpper = surelabSettings.HasUpper,
            FilenameMode = (byte)surelabSettings.FilenameMode,
            OrderIdMode = (byte)surelabSettings.OrderIdMode
        };
    }

    /// <summary>
    /// SLD outputs have an empty folder, keep the IP address in PcName and use Options 0; the
    /// output id comes from the SLD data itself.
    /// </summary>
    private static Output SettingsToSldOutput(Guid modelId, in IfCommonData.Sld.SldData sldSettings, string name)
    {
        return new Output
        {
            Id = sldSettings.OutputId,
            Name = name,
            Folder = string.Empty,
            MinilabModelId = modelId,
            PcName = sldSettings.IpAddress,
            Options = 0
        };
    }

    /// <summary>
    /// Builds SldData carrying only the output id; every other field keeps its default.
    /// </summary>
    internal static IfCommonData.Sld.SldData SettingsToSldData(Guid outputId)
    {
        return new IfCommonData.Sld.SldData
        {
            OutputId = outputId
        };
    }

    /// <summary>
    /// Adds a DPOF output.
    /// </summary>
    public async Task<Guid?> AddDpofOutputAsync(Guid id, IfCommonData.InputOutputSettings.DpofSettings dpofViewData)
    {
        await using var imageFlowContext = new ImageFlowContext();
        var output = await imageFlowContext.Outputs
            .FirstOrDefaultAsync(p => p.Id == id);

        if (output is null)
        {
            output = new Output
            {
                Id = id,
                MinilabModelId = ModelDpofId
            };

            await imageFlowContext.Outputs.AddAsync(output);

            // The printer is added only when the output is new, so later calls that change
            // PrinterName update the output's PcName but not this printer row.
            imageFlowContext.Printers.Add(new Printer
            {
                Id = Guid.NewGuid(),
                OutputId = output.Id,
                PrinterName = dpofViewData.PrinterName,
                PrinterModel = "Noritsu Dpof"
            });
        }

        // These fields are set for new and existing outputs alike.
        output.Name = dpofViewData.Name;
        output.PcName = dpofViewData.PrinterName;
        output.Folder = dpofViewData.Folder;
        // The DPOF id is stored as its integer value in Options.
        output.Options = (int)dpofViewData.DpofId;

        try
        {
            await imageFlowContext.SaveChangesAsync();
            return output.Id;
        }
        catch (Exception)
        {
            // A failed save returns null rather than throwing, so callers must check the result.
            return default;
        }
    }

#nullable disable
}

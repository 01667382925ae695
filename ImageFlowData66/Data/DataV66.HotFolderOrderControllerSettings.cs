/*
 * Reads hot-folder and order-controller configuration rows through a new ImageFlowContext on each
 * call and maps them into settings objects, with defaults where nullable columns are empty.
 * Hot-folder lookups use the input id and load the related Input row. Order-controller lookups use
 * the output id and load the Output row; GetOrderController also loads its printers.
 * GetHotFolderSizeSettings, GetNoritsuHotFolderSettingsAsync and GetOrderController throw
 * NullReferenceException when no row matches, while GetHotFolderSizeSortMode and
 * GetOrderControllerPrintAsync return default settings instead. Stored integers are cast directly
 * to enums, and option bit fields are split into booleans with HasFlag.
 */
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using ImageFlowData66;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IImageflowData
    {
        public async Task<HotFolderSettings> GetHotFolderSizeSettings(Guid id)
        {
            // The context is created and disposed within this call, so no tracked entities carry
            // over between calls.
            await using ImageFlowContext db = new(null);
            // SingleOrDefaultAsync throws if more than one row has this InputId. Input is included
            // because the name, folder and archive mode come from it.
            HotFolderSize? hotFolderSize = await db.HotFolderSizes.Include(p => p.Input).SingleOrDefaultAsync(p => p.InputId == id);
            if (hotFolderSize == null) throw new NullReferenceException("Cannot get hotfolder settings");

            HotFolderSettings settings = new HotFolderSettings();
            settings.InputId = hotFolderSize.Input.Id;
            settings.Name = hotFolderSize.Input.Name;
            settings.Folder = hotFolderSize.Input.Folder;
            // A null SortMode or SortOrder becomes whichever enum member has the value 0.
            settings.SortMode = (HotfolderSortMode)(hotFolderSize.SortMode ?? 0);
            settings.SortOrder = (HotfolderSortOrder)(hotFolderSize.SortOrder ?? 0);

            // When no archive mode is stored, processed files are set to be deleted.
            if (hotFolderSize.Input.ArchiveMode == null)
            {
                settings.ArchiveMode = DeleteMode.Delete;
            }
            else
            {
                settings.ArchiveMode = (DeleteMode)hotFolderSize.Input.ArchiveMode;
            }

            // Archive_On_Output is turned back into Delete, so this method never returns that
            // mode.
            if (settings.ArchiveMode == DeleteMode.Archive_On_Output)
            {
                settings.ArchiveMode = DeleteMode.Delete;
            }

            // A null wait time gives 5, but a stored 0 stays 0.
            settings.WaitTime = hotFolderSize.WaitTime ?? 5;
            return settings;
        }
        public async Task<HotfolderSort> GetHotFolderSizeSortMode(Guid id)
        {
            await using ImageFlowContext db = new(null);
            HotFolderSize? hotFolderSize = await db.HotFolderSizes.Include(p => p.Input).SingleOrDefaultAsync(p => p.InputId == id);
            // With no matching row, the new HotfolderSort is returned with only the values its
            // constructor sets.
            HotfolderSort settings = new();
            if (hotFolderSize != null)
            {
                // Nulls here map to the named defaults First_In_Out_Print and ASC, not to a cast
                // of 0 as in GetHotFolderSizeSettings.
                if (hotFolderSize.SortMode != null)
                {
                    settings.SortMode = (HotfolderSortMode)hotFolderSize.SortMode;
                }
                else
                {
                    settings.SortMode = HotfolderSortMode.First_In_Out_Print;
                }

                if (hotFolderSize.SortOrder != null)
                {
                    settings.SortOrder = (HotfolderSortOrder)hotFolderSize.SortOrder;
                }
                else
                {
                    settings.SortOrder = HotfolderSortOrder.ASC;
                }
            }
            return settings;
        }
        public async Task<NoritsuHotFolderSettings> GetNoritsuHotFolderSettingsAsync(Guid id)
        {
            NoritsuHotFolderSettings settings = new();
            using (ImageFlowContext db = new(null))
            {
                // A missing row throws, and more than one row with this InputId makes
                // SingleOrDefaultAsync throw.
                NHotFolder? nHotFolder = await db.NHotFolders.Include(p => p.Input).SingleOrDefaultAsync(p => p.InputId == id);
                if (nHotFolder == null) throw new NullReferenceException("Invalid Data Get NoritsuHotFolder Settings");

                settings.Id = id;
                settings.Name = nHotFolder.Input.Name;
                settings.Folder = nHotFolder.Input.Folder;
                settings.BackprintMode = nHotFolder.BackprintMode;
                if (nHotFolder.Input.ArchiveMode != null)
                {
                    settings.DeleteMode = (DeleteMode)nHotFolder.Input.ArchiveMode;
                }
                else
                {
                    // default is the enum member with value 0.
                    settings.DeleteMode = default;
                }

                if (nHotFolder.Input.Options != null)
                {
                    settings.OPTIONS = (InputOption)nHotFolder.Input.Options;
                }
                else
                {
                    settings.OPTIONS = 0;
                }
                // The name mode follows only the KEEP_ORDER flag. For example, null Options gives
                // OPTIONS 0, which has no flags set, so OrderNameMode is None.
                if (settings.OPTIONS.HasFlag(InputOption.KEEP_ORDER))
                {
                    settings.OrderNameMode = OrderNameMode.Max_Nameing;
                }
                else
                {
                    settings.OrderNameMode = OrderNameMode.None;
                }
                return settings;
            }
        }
        public async Task<SurelabSettings> GetOrderController(Guid outputId)
        {
            SurelabSettings returnValue = new SurelabSettings();
            using (ImageFlowContext db = new(null))
            {
                // ThenInclude loads the output's printers, which supply the printer name and
                // monitor type below.
                OrderController? orderController = await db.OrderControllers.Include(p => p.Output)
                    .ThenInclude(p => p.Printers).SingleOrDefaultAsync(p => p.OutputId == outputId);
                if (orderController is null) throw new NullReferenceException("Data does not exist");
                returnValue.IsEnabled = orderController.Output.IsEnabled;
                returnValue.PcName = orderController.Output.PcName;
                returnValue.OutputId = orderController.OutputId;
                returnValue.Delay = orderController.Delay ?? 0;
                returnValue.Folder = orderController.Output.Folder;
                returnValue.IdPreset = orderController.IdPreset;
                returnValue.HasUpper = orderController.HasUpper ?? false;
                returnValue.Monitor = orderController.Monitor;
                returnValue.Name = orderController.Output.Name;

                // Only the first loaded printer is used, and an output with no printers leaves
                // PrinterName and MonitorType unset.
                string? printerName = orderController.Output.Printers.FirstOrDefault()?.PrinterName;
                if (printerName != null)
                {
                    returnValue.PrinterName = printerName;
                    // "D3000" is tested first, so a name containing both strings gets
                    // Hot_Folder__D3000. A name matching neither leaves MonitorType at its initial
                    // value.
                    if (printerName.Contains("D3000")) returnValue.MonitorType = MonitorType.Hot_Folder__D3000;
                    else if (printerName.Contains("Order Controller")) returnValue.MonitorType = MonitorType.Hot_Folder__OC;
                }

                // Null mode columns leave these properties at their initial values.
                if (orderController.OrderIdMode != null)
                    returnValue.OrderIdMode = (OrderMode)orderController.OrderIdMode;
                if (orderController.FilenameMode != null)
                    returnValue.FilenameMode = (FilenameMode)orderController.FilenameMode;
                if (orderController.Output.Options != null)
                {
                    // Options is a bit field. For example, a value with GROUP_ON_CUT_MARK set and
                    // INVERT_NEGATIVES clear gives Group true and ReversePrint false.
                    OutputOption options = (OutputOption)orderController.Output.Options;
                    returnValue.Group = options.HasFlag(OutputOption.GROUP_ON_CUT_MARK);
                    returnValue.ReversePrint = options.HasFlag(OutputOption.INVERT_NEGATIVES);
                }
                else
                {
                    returnValue.Group = false;
                    returnValue.ReversePrint = false;
                }
                return returnValue;
            }
        }
        public async Task<OrderControllerSettings> GetOrderControllerPrintAsync(Guid outputId)
        {
            await using (ImageFlowContext db = new(null))
            {
                // The entity is read without change tracking. FirstOrDefaultAsync takes the first
                // match and does not throw on duplicates.
                Output? target = await db.Outputs.Where(p => p.Id == outputId)
                    .Include(p => p.OrderController).AsNoTracking().FirstOrDefaultAsync();
                // A missing output, or one with no order controller, returns Local order ids, no
                // filename mode and both flags off instead of throwing.
                if (target?.OrderController == null)
                {
                    return new OrderControllerSettings
                    {
                        FilenameMode = FilenameMode.None,
                        OrderIdMode = OrderMode.Local,
                        Group = false,
                        Reverse = false
                    };
                }
                else
                {
                    OrderControllerSettings setting = new OrderControllerSettings();
                    // Here null modes become the enum members with value 0, while the fallback
                    // above names None and Local explicitly.
                    setting.FilenameMode = (FilenameMode)(target.OrderController.FilenameMode ?? 0);
                    setting.OrderIdMode = (OrderMode)(target.OrderController.OrderIdMode ?? 0);
                    if (target.Options != null)
                    {
                        OutputOption options = (OutputOption)target.Options;
                        setting.Group = options.HasFlag(OutputOption.GROUP_ON_CUT_MARK);
                        setting.Reverse = options.HasFlag(OutputOption.INVERT_NEGATIVES);
                    }
                    else
                    {
                        setting.Group = false;
                        setting.Reverse = false;
                    }
                    return setting;
                }
            }
        }
    }
}

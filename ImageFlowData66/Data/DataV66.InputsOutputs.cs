/*
 * Reads minilab inputs, minilab outputs with their printers, and one Windows print page setting
 * from the database, and maps each into the shared IfCommonData types. Each method opens its own
 * ImageFlowContext and disposes it when it returns, so every result is fully loaded before that
 * happens. The outputs method also works out each output's PC type and monitoring flags from its
 * model type and first printer.
 */
using Microsoft.EntityFrameworkCore;
using ServiceReferences;
using System;
using System.Linq;
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.Minilabs;
using System.Collections.Generic;
using static IfCommonData.IImageflowData;
using System.Threading.Tasks;

namespace ImageFlowData66.Data
{
    /// <summary>
    /// Database entity framework class for the Ver 6.6 database
    /// </summary>
    public partial class DataV66 : IImageflowData
    {
        /// <summary>
        /// Runs one query that joins each input to its model and returns the projected inputs in
        /// the order the database gives.
        /// </summary>
        public async Task<IList<MinilabInput>> GetInputsAsync()
        {

            await using var context = new ImageFlowContext(null);

            // The Select projection already reads MinilabModel.Type. The stored archive mode is
            // cast straight to DeleteMode, so the stored numbers must line up with that enum's
            // values; an input without one reads as None.
            return await context.Inputs.Include(p => p.MinilabModel).Select(p => new MinilabInput(p.Folder, p.Id, p.Name, p.MinilabModel.Type)
            {
                FileDeleteMode = (DeleteMode)(p.ArchiveMode ?? 0)
            }
            ).ToListAsync();
        }

        /// <summary>
        /// Returns the outputs sorted by name, each with its printers attached in printer-name
        /// order.
        /// </summary>
        public async Task<IList<MinilabOutput>> GetOutputsAsync()
        {
            var list = new List<MinilabOutput>();
            await using var context = new ImageFlowContext(null);
            // The three Include calls load the model, printers and order controller in the same
            // query so the loop below can read them.
            var query = context.Outputs
                .Include(p => p.MinilabModel)
                .Include(p => p.Printers)
                .Include(p => p.OrderController)
                .OrderBy(p => p.Name);

            // The foreach runs the query synchronously, even though the method is async.
            foreach (var output in query)
            {
                bool monitor = false;
                bool monitorQueue = false;
                // Only the "S" branch changes this, so SLD and other outputs keep the default of
                // 0.
                MonitorType monitorType = 0;

                PcType pcType;
                // Model type "7" is an SLD controller: always monitored, with no queue
                // monitoring and MonitorType left at its default of 0.
                if (output.MinilabModel.Type == "7")
                {
                    pcType = PcType.SldController;
                    monitor = true;
                    monitorQueue = false;
                }
                else if (output.MinilabModel.Type == "S")
                {
                    pcType = PcType.Orbit2;
                    // An Orbit2 output is monitored only when it has an order controller row, but
                    // its queue monitoring is always on.
                    monitor = output.OrderController != null;
                    monitorQueue = true;
                    // The first printer in loaded order decides the type, not the first by name: a
                    // name containing "D3000" (case-sensitive) gives Queue, and any other name or
                    // no printer gives Total.
                    var printer = output.Printers.FirstOrDefault();
                    if (printer != null && printer.PrinterName.Contains("D3000"))
                    {
                        monitorType = MonitorType.Queue;
                    }
                    else
                    {
                        monitorType = MonitorType.Total;
                    }
                }
                else
                {
                    pcType = PcType.Other;
                    monitor = false;
                    monitorQueue = false;
                }
                
                // With no order controller, OrderPause and IdPreset stay null, and a null print
                // count becomes 0.
                var minilabOutput = new MinilabOutput() 
                {
                    MinilabId = output.Id,
                    IsOutput = true,
                    Folder = output.Folder,
                    MinilabName = output.Name,
                    Name = output.Name,
                    PcName = output.PcName,
                    Monitor = monitor,
                    MonitorQueue = monitorQueue,
                    PcType = pcType,
                    MinilabType = output.MinilabModel.Type,
                    Prints = output.PrintCount ?? 0,
                    IsEnabled = output.IsEnabled,
                    OrderPause = output.OrderController?.Delay,
                    IdPreset = output.OrderController?.IdPreset,
                    MonitorType = monitorType
                };
                 
                // The output is added before its printers; they go into this same object, so the
                // list entry still gets them.
                list.Add(minilabOutput);

                var printers = output.Printers.OrderBy(p => p.PrinterName).ToList();
                foreach (var p in printers)
                {
                    // Each printer keeps a reference to its parent output and copies the output's
                    // folder, PC name and name.
                    minilabOutput.Printers.Add(new MinilabPrinter(minilabOutput)
                    {
                        Name = p.PrinterName,
                        MinilabId = p.Id,
                        Folder = output.Folder,
                        PcName = output.PcName,
                        MinilabName = output.Name,
                        PrinterName = p.PrinterName
                    });
                }
            }


            return list;
        }

        /// <summary>
        /// Get the windows printer settings from the database.
        /// </summary>
        public async Task<WinPrintSetting?> GetWinPrintSettings(Guid channelId)
        {

            await using var context = new ImageFlowContext(null);
            var query = from p in context.WinPrinterPages.Include(p => p.WinPrinter)
                        where p.Id == channelId
                        select new WinPrintSetting()
                        {
                            // Width96 and Height96 are divided by 96.0 to get inches, so 600
                            // becomes 6.25; the .0 keeps the fraction.
                            devModeItem = p.DevModeBytes,
                            schema = p.Schema,
                            selectedPrinter = p.WinPrinter.PrinterName,
                            pageName = p.Name,
                            widthIn = p.Width96 / 96.0,
                            heightIn = p.Height96 / 96.0,
                            imageHeightIn = p.ImageHeightIn,
                            imageWidthIn = p.ImageWidthIn
                        };

            // Returns null when no page has the given id.
            return await query.FirstOrDefaultAsync();
        }
    }
}

/*
 * Saves Surelab order controller settings for an output, and reads the page names of a Windows
 * printer. The update runs under the shared lockerSlim semaphore and inside one transaction. It
 * edits the output row, its order controller and its printers, then saves and commits. Any failure
 * rolls back and returns false.
 */
using IfCommonData;
using IfCommonData.InputOutputSettings;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IImageflowData
    {
        public async Task<bool> UpdateOrderControllerAsync(Guid outputId, SurelabSettings surelabSettings)
        {
            var ret = false;
            // Waiting happens before the try, so the finally releases only a slot that was
            // actually taken. Other calls waiting on lockerSlim block here until the update ends.
            await lockerSlim.WaitAsync();
            try
            {
                using ImageFlowContext context = new();

                await using var transaction = await context.Database.BeginTransactionAsync();
                try
                {
                    
                    // The output is found by surelabSettings.OutputId, while the order controller
                    // below is found by the outputId argument. Include loads the printers so the
                    // list edits below can see them.
                    var output = await context.Outputs.Include(p => p.Printers)
                        .SingleOrDefaultAsync(p => p.Id == surelabSettings.OutputId);
                    if (output == null)
                        throw (new Exception("Invalid"));
                    output.IsEnabled = surelabSettings.IsEnabled;
                    output.Name = surelabSettings.Name;
                    output.PcName = surelabSettings.PcName;
                    output.ReversePrint = (byte?)(surelabSettings.ReversePrint ? 1 : 0);
                    var enableOptions = SetSurelabOptions(output.Options, surelabSettings.Group, surelabSettings.ReversePrint);
                    output.Options = (int?)enableOptions;

                var oc = await context.OrderControllers.SingleOrDefaultAsync(p => p.OutputId == outputId);
                    if (oc == null)
                        throw (new Exception("Invalid"));
                    oc.Monitor = surelabSettings.Monitor;
                    oc.Delay = surelabSettings.Delay;
                    oc.IdPreset = surelabSettings.IdPreset;
                    oc.HasUpper = surelabSettings.HasUpper;
                    oc.FilenameMode = (byte)surelabSettings.FilenameMode;
                    oc.OrderIdMode = (byte)surelabSettings.OrderIdMode;
                    // Keeps at most one printer. With three printers, Skip(1) marks two for
                    // removal and the first in enumeration order stays to receive the new name.
                    var printers = output.Printers;
                    int count = printers.Count();
                    if (count > 1)
                    {
                        context.Printers.RemoveRange(printers.Skip(1));
                    }
                    var printer = printers.FirstOrDefault();
                    if (printer == null)
                    {
                        printer = new Printer { OutputId = output.Id, Id = Guid.NewGuid() };
                        context.Printers.Add(printer);
                    }

                    printer.PrinterName = surelabSettings.PrinterName;
                    printer.PrinterModel = surelabSettings.PrinterName;

          
                // Saving goes through ImageFlowContext.SaveChangesAsync, which empties
                // DataV66.CachedLookups when the output row has changed.
                await context.SaveChangesAsync();
                    await transaction.CommitAsync();
                    ret = true;
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    ret = false;
                }

            }
            catch (Exception ex)
            {
                // Reached by errors outside the inner try, such as starting the transaction, or by
                // a rollback that itself fails.
                ret = false;
            }
            finally
            {
                lockerSlim.Release();
            }

            return ret;
        }

        public async Task<Dictionary<string,string>> WinPrinterChannels(Guid outputId)
        {
            using ImageFlowContext context = new();
            // Returns the pages whose WinPrinterId equals outputId, keyed by page Id as a string
            // and valued by name. This read takes no lock.
            return await context.WinPrinterPages.Where(p => p.WinPrinterId == outputId).Select(p => new {p.Id, p.Name}).ToDictionaryAsync(t => t.Id.ToString(), t => t.Name);
        }
    }
}

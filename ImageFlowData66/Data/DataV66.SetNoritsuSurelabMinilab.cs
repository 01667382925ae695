/*
 * Writes minilab configuration to the database: a Noritsu hot-folder input, a Surelab output and a
 * general minilab output. Each method waits on the shared lockerSlim semaphore, opens a new
 * ImageFlowContext and does all its writes inside one transaction, releasing the semaphore in a
 * finally block. GetInput or GetOutput is called first with a one-letter type code ("H", "S" or
 * "M") to get the base row, and detail rows are then added or updated before SaveChangesAsync and
 * CommitAsync. Failures are caught and turned into a null result instead of an exception.
 */
using IfCommonData.InputOutputSettings;
using IfCommonData.Minilabs;
using ImageFlowData66.DTO;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using ServiceReferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IfCommonData.IImageflowData
    {
        /// <summary>
        /// Returns the Id of the Input from GetInput on success, or null if any step inside the
        /// transaction throws.
        /// </summary>
        public async Task<Guid?> SetNoritsuHotfolderInput(NoritsuHotFolderSettings noritsuHotFolderSettings,Guid id) 
        {
            // The wait comes before the try, so the finally below releases only a semaphore slot
            // that was actually taken.
            await lockerSlim.WaitAsync();
            try
            {
                await using ImageFlowContext db = new(null);

                await using (IDbContextTransaction transaction = await db.Database.BeginTransactionAsync())
                {
                    try
                    {
                        Input input = await GetInput(db, id, "H", noritsuHotFolderSettings.Name, noritsuHotFolderSettings.Folder, (int)noritsuHotFolderSettings.OPTIONS, (byte)noritsuHotFolderSettings.DeleteMode, noritsuHotFolderSettings.ArchiveFolder);
                        // The hot-folder row is looked up through its Input navigation using the
                        // id argument; at most one match is used.
                        NHotFolder? nHotFolder = await db.NHotFolders.FirstOrDefaultAsync(p => p.Input.Id == id);
                        if (nHotFolder == null)
                        {
                            // The new row is added to the context before its fields are set;
                            // because it is tracked, the values assigned afterwards are still
                            // saved.
                            nHotFolder = new NHotFolder();
                            db.NHotFolders.Add(nHotFolder);
                            nHotFolder.InputId = id;
                        }
                        nHotFolder.BackprintMode = noritsuHotFolderSettings.BackprintMode;
                        input.ArchiveMode = (byte)noritsuHotFolderSettings.DeleteMode;
                        await db.SaveChangesAsync();
                        await transaction.CommitAsync();
                        return input.Id;
                    }
                    catch (Exception)
                    {
                        // Rolling back undoes anything GetInput staged, and returning null tells
                        // the caller that nothing was stored.
                        await transaction.RollbackAsync();
                        return null;
                    }
                }
            }
            finally
            {
                // Release the semaphore
                lockerSlim.Release();
            }
        }

        /// <summary>
        /// Builds a single Printer whose name and model both come from PrinterName, gets the output
        /// with code "S" and no print count, then attaches one OrderController built from the
        /// settings.
        /// </summary>
        public async Task<Guid?> SetSurelabOutput(SurelabSettings surelabSettings, Guid id)
        {
            await lockerSlim.WaitAsync();
            try
            {
                await using ImageFlowContext db = new(null);

                await using (IDbContextTransaction transaction = await db.Database.BeginTransactionAsync())
                {
                    IList<Printer> printers = new List<Printer> { new Printer { Id = Guid.NewGuid(), PrinterName = surelabSettings.PrinterName, PrinterModel = surelabSettings.PrinterName } };
                    Output output = await GetOutput(db, id, "S", surelabSettings.Name, surelabSettings.PcName, surelabSettings.Folder, null, printers);
                    OrderController orderController = CreateOrderController(output.Id, ref surelabSettings);
                    db.OrderControllers.Add(orderController);
                    try
                    {
                        // Only saving and committing are covered by this inner catch; exceptions
                        // from GetOutput or CreateOrderController reach the outer catch instead.
                        await db.SaveChangesAsync();
                        await transaction.CommitAsync();
                        return output.Id;
                    }
                    catch (Exception)
                    {
                        await transaction.RollbackAsync();
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                // Here the transaction is disposed without a commit, which rolls it back in EF
                // Core, so null again means nothing was stored.
                return null;
            }

            finally
            {
                // Release the semaphore
                lockerSlim.Release();
            }
        }

        /// <summary>
        /// Returns a MinilabOutput that holds the new output's Id and echoes the pctype argument
        /// unchanged.
        /// </summary>
        public async Task<MinilabOutput> SetMinilabOutput(Guid id, string pcName, int printCount, IList<PrinterItem> printerItems, IList<OrderControllerItem> orderControllerItems, PcType pctype)
        {
            // This variable is never assigned, so both catch blocks return null.
            MinilabOutput? minilabOutput = null;
            try
            {
                await lockerSlim.WaitAsync();
                await using ImageFlowContext db = new(null);

                await using (IDbContextTransaction transaction = await db.Database.BeginTransactionAsync())
                {
                    try
                    {
                        IList<Printer> printers = new List<Printer>();
                        // Each PrinterItem becomes a new Printer with a fresh Guid, so two items
                        // give two Printer rows with distinct ids.
                        foreach (PrinterItem item in printerItems)
                        {
                            Printer printer = new Printer
                            {
                                Id = Guid.NewGuid(),
                                PrinterName = item.PrinterName,
                                PrinterModel = item.PrinterModel
                            };
                            printers.Add(printer);
                        }
                        // The PC name is used as both the output's name and its PC name. The
                        // folder always comes from VarGlobal.TargetFolder.
                        Output output = await GetOutput(db, id, "M", pcName, pcName, VarGlobal.TargetFolder,printCount,  printers);



                        // An empty orderControllerItems list adds no controllers, but the output
                        // and its printers are still saved and committed.
                        foreach (OrderControllerItem item in orderControllerItems)
                        {
                            OrderController oc = CreateOrderController(output.Id, item);                            
                            db.OrderControllers.Add(oc);
                        }
                        await db.SaveChangesAsync();
                        await transaction.CommitAsync();
                        return new MinilabOutput
                        {
                            Id = output.Id, 
                            PcType = pctype
                        };
                    }
                    catch (Exception)
                    {
                        await transaction.RollbackAsync();
                        return minilabOutput;
                    }
                }
            }
            catch
            {                
                return minilabOutput;
            }
            finally
            {
                // Release the semaphore
                lockerSlim.Release();
            }
        }

    }
}

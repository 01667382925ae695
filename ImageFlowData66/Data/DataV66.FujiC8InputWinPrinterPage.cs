/*
 * Stores two kinds of settings through ImageFlowContext, each call using its own short-lived
 * context and transaction. CreateFujiC8InputAsync lets one caller in at a time through lockerSlim.
 * It gets the input through GetInput on the same context, then inserts or updates the FujiC8 row
 * for that input, and wraps any failure in a new exception after rolling back.
 * AddUpdateWinPrinterPageAsync takes no lock: it upserts one page under an existing printer and
 * reports the outcome as a bool instead of throwing.
 */
namespace ImageFlowData66.Data;

using IfCommonData;
using IfCommonData.InputOutputSettings;

using Microsoft.EntityFrameworkCore;

using System;

using System.Text.Json;

using IfCommonData.WinPrinter;
using Microsoft.EntityFrameworkCore.Storage;

public partial class DataV66 : IImageflowData
{
    public async Task<Guid> CreateFujiC8InputAsync(Guid id, FujiC8Settings fujiC8Settings)
    {
        // Only one caller at a time runs the create; the finally below releases the lock even when
        // the inner block rethrows.
        await lockerSlim.WaitAsync();
        try
        {
            await using ImageFlowContext dbContext = new();

            await using IDbContextTransaction transaction = await dbContext.Database.BeginTransactionAsync();
            try
            {
                // GetInput gets this context, so any changes it tracks are saved and then
                // committed or rolled back together with the FujiC8 row.
                var input = await GetInput(dbContext, id, "F", fujiC8Settings.Name, fujiC8Settings.Folder, fujiC8Settings.OPTIONS, (byte)fujiC8Settings.Delete, fujiC8Settings.ArchiveFolder);

                FujiC8Input? fujiC8Input = await dbContext.FujiC8Inputs.SingleOrDefaultAsync(p => p.InputId == id);

                if (fujiC8Input is null)
                {
                    fujiC8Input = new()
                    {
                        InputId = input.Id,
                        OrderHeader = fujiC8Settings.OrderHeader
                    };
                    await dbContext.FujiC8Inputs.AddAsync(fujiC8Input);
                }

                // Set again so that an existing row also gets the new header; for a new row this
                // repeats the initializer.
                fujiC8Input.OrderHeader = fujiC8Settings.OrderHeader;

                await dbContext.SaveChangesAsync();

                await transaction.CommitAsync();

                return fujiC8Input.InputId;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                // Callers see this wrapper, with the original error as its InnerException.
                throw new Exception("Error encountered while saving C8 data", ex);
            }
        }
        finally
        {
            lockerSlim.Release();
        }
    }

    public async Task<bool> AddUpdateWinPrinterPageAsync(Guid outputId, WinPrinterPageViewData pageViewData)
    {
        await using ImageFlowContext dbContext = new();

        await using IDbContextTransaction transaction = await dbContext.Database.BeginTransactionAsync();

        WinPrinter? winPrinter = await dbContext.WinPrinters.SingleOrDefaultAsync(p => p.OutputId == outputId);

        if (winPrinter is not null)
        {
            // The page is looked up by Id alone, so an existing page keeps its WinPrinterId.
            WinPrinterPage? winPrinterPage = await dbContext.WinPrinterPages.FirstOrDefaultAsync(p => p.Id == pageViewData.Id);

            if (winPrinterPage is null)
            {
                winPrinterPage = new()
                {
                    Id = pageViewData.Id,
                    WinPrinterId = winPrinter.OutputId
                };
                await dbContext.WinPrinterPages.AddAsync(winPrinterPage);
            }

            winPrinterPage.Name = pageViewData.Name;
            winPrinterPage.DevModeBytes = pageViewData.DevModeBytes;

            winPrinterPage.Name = pageViewData.Name;
            winPrinterPage.Width96 = pageViewData.Width96;
            winPrinterPage.Height96 = pageViewData.Height96;
            winPrinterPage.RealWidth96 = pageViewData.RealWidth96;
            winPrinterPage.RealHeight96 = pageViewData.RealHeight96;
            winPrinterPage.Duplex = (int?)pageViewData.Duplex;
            winPrinterPage.Borderless = (int?)pageViewData.Borderless;
            winPrinterPage.Dpi = pageViewData.Dpi;
            winPrinterPage.Schema = pageViewData.Schema;
            winPrinterPage.PageNumber = pageViewData.PageNumber;

            try
            {
                await dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
                return true;
            }
            catch (Exception)
            {
                await transaction.RollbackAsync();
                // A save failure is not rethrown and reaches the caller only as false.
                return false;
            }
        }
        // No printer for outputId: nothing is saved, and the transaction is disposed without a
        // commit.
        return false;
    }
}

/*
 * Writes minilab and PDF input configuration to the database through ImageFlowContext.
 * CreateMinilab finds or adds an output by name and attaches printers and order controllers to it.
 * SetPdfInput updates an input and inserts or updates its Pdf row, one call at a time under
 * lockerSlim. Each call opens its own context and transaction, saves once, and returns null after
 * a rollback if anything throws.
 */
using IfCommonData;
using IfCommonData.Minilabs;
using IfCommonData.Pdf;
using Microsoft.EntityFrameworkCore;
using ServiceReferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ImageFlowData66.Data;

public partial class DataV66 : IImageflowData
{
    /// <summary>
    /// printCount is stored only when a new output is created; a reused output keeps its stored
    /// count, and the result echoes only pcName and pctype.
    /// </summary>
    public async Task<MinilabOutput> CreateMinilab(string pcName, int printCount,
        IList<PrinterItem> printerItems, IList<OrderControllerItem> orderControllerItems, PcType pctype)
    {
        await using var context = new ImageFlowContext();
        await using var transaction = await context.Database.BeginTransactionAsync();
        try
        {
            // Reuses the output with this name, or adds a new one on the "S" model, as AddOutput
            // does, with a fresh Guid, empty folder and enabled flag. Two outputs sharing the name
            // make SingleOrDefault throw, which lands in the rollback.
            var newOutput = (await context.Outputs.Include(p => p.Printers)
                .Include(p => p.OrderController)
                .SingleOrDefaultAsync(p => p.Name == pcName)) ?? context.Outputs.Add(new Output()
            {
                Id = Guid.NewGuid(),
                MinilabModelId = (await GetMinilabModel(context, "S")).id,
                Folder = "",
                Name = pcName,
                PrintCount = printCount,
                IsEnabled = true
            }).Entity;
            // The output's Id links the printers, so a newly added output's Guid must exist before
            // this call; order controllers are added without it.
            await AddPrinters(context, printerItems, newOutput.Id);
            await AddOrderControllers(context, orderControllerItems);
            // All changes are saved in this single SaveChangesAsync and then committed together.
            await context.SaveChangesAsync();
            await transaction.CommitAsync();
            return new MinilabOutput()
            {
                PcName = pcName,
                PcType = pctype
            };
        }
        catch (Exception)
        {
            // Exceptions are swallowed, so callers must treat null as failure.
            await transaction.RollbackAsync();
            return null;
        }
    }

    public async Task<Guid?> SetPdfInput(Guid id, PdfInputSettings pdfSettings)
    {
        // The finally releases the semaphore on every path, including the null return from the
        // inner catch.
        await lockerSlim.WaitAsync();
        try
        {
            await using var context = new ImageFlowContext();
            await using var transaction = await context.Database.BeginTransactionAsync();
            try
            {
                var input = await GetInput(context, id, "A", pdfSettings.Name, pdfSettings.Folder,
                    pdfSettings.OPTIONS, (byte)pdfSettings.Delete, pdfSettings.Folder);
                // If no Pdf row is found by its input's Id, a new one is added with InputId set,
                // so repeated calls update the same row.
                var pdf = await context.Pdfs.FirstOrDefaultAsync(p => p.Input.Id == id);
                if (pdf == null)
                {
                    pdf = new Pdf();
                    context.Pdfs.Add(pdf);
                    pdf.InputId = id;
                }

                pdf.Dpi = pdfSettings.Dpi;
                // The enum settings are stored as their int and byte values.
                pdf.Crop = (int)pdfSettings.Crop;
                pdf.Cm = (byte)pdfSettings.Cm.PdfCmMode;
                pdf.Profile = pdfSettings.Profile;
                await context.SaveChangesAsync();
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
}

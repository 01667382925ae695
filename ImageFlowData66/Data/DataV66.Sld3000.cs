/*
 * Saves SLD3000 output settings in one database transaction. The output row is found by Id or
 * created, then renamed. Other D3000 printers under that output are deleted. When a printer name
 * is given, the printer and its page rows are found or created. Any exception rolls back the
 * changes and returns false instead of throwing.
 */
using IfCommonData;
using IfCommonData.Sld;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IImageflowData
    {
        public async Task<bool> SaveSld3000Settings(Sld3000Data sld3000Settings)
        {
            await using (var db = new ImageFlowContext())
            {
                // The transaction spans the whole save, so a failure anywhere undoes the removals
                // and the inserts together.
                await using var transaction = await db.Database.BeginTransactionAsync();

                try
                {
                    var output = await db.Outputs.SingleOrDefaultAsync(p => p.Id == sld3000Settings.Id);
                    if (output == null)
                    {
                        output = new Output
                        {
                            Id = sld3000Settings.Id,
                        };
                        db.Outputs.Add(output);
                    }
                    output.Name = sld3000Settings.Name;
                    // PcName is filled from the IP address in the settings.
                    output.PcName = sld3000Settings.IpAddress;

                    // Every D3000 printer of this output except the given PrinterId is deleted.
                    var extraPrinters = await db.Printers.Where(p => p.PrinterModel == "D3000" && p.OutputId == output.Id && p.Id != sld3000Settings.PrinterId).ToListAsync();
                    if (extraPrinters.Any())
                    {
                        db.Printers.RemoveRange(extraPrinters);
                    }
                    // With a blank or whitespace PrinterName, no printer or page is written, but
                    // the removal above still runs.
                    if (!string.IsNullOrWhiteSpace(sld3000Settings.PrinterName))
                    {
                        var printer = await db.Printers.FirstOrDefaultAsync(p => p.Id == sld3000Settings.PrinterId);
                        // An existing printer keeps its stored name, model and OutputId. Only a
                        // newly created printer gets these values.
                        if (printer == null)
                        {
                            printer = new Printer();
                            printer.Id = sld3000Settings.PrinterId;
                            printer.OutputId = sld3000Settings.OutputId;
                            printer.PrinterModel = "D3000";
                            printer.PrinterName = sld3000Settings.PrinterName;
                            await db.Printers.AddAsync(printer);
                        }

                        // Pages are matched by their own Id, so a page already tied to another
                        // printer is moved to this one.
                        foreach (var pageSetting in sld3000Settings.Sld3000PageList)
                        {
                            var page = await db.Sld3000Pages.SingleOrDefaultAsync(p => p.Id == pageSetting.Id);
                            if (page == null)
                            {
                                page = new()
                                {
                                    Id = pageSetting.Id,
                                };
                                db.Sld3000Pages.Add(page);
                            }

                            page.PrinterId = printer.Id;
                            // The settings' HeightIn is stored as the page's LengthIn.
                            page.LengthIn = pageSetting.HeightIn;
                            page.WidthIn = pageSetting.WidthIn;
                            page.PageNumber = pageSetting.PageNumber;
                            page.Name = pageSetting.Name;
                        }
                    }

                    // Nothing reaches the database before this call, which writes the deletes,
                    // inserts and updates in one batch.
                    await db.SaveChangesAsync();
                    await transaction.CommitAsync();
                    return true;
                }
                catch (Exception ex)
                {
                    // The exception detail is dropped, so callers see only false.
                    await transaction.RollbackAsync();
                    return false;
                }
            }
        }

    }
}

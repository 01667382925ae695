using IfCommonData.InputOutputSettings;
using static IfCommonData.Pdf.PdfCommonSettings;
using IfCommonData.Sld;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IfCommonData.IImageflowData
    {
        /// <summary>
        /// Updates the name, folder, archive mode and options of the input behind a hot folder.
        /// Returns false when no hot folder has this input id, or when the save throws.
        /// </summary>
        public async Task<bool> UpdateHotFolderSettings(Guid inputId, NoritsuHotFolderSettings noritsuHotFolderSettings)
        {
            using (var context = new ImageFlowContext())
            {
                // SingleOrDefaultAsync throws if more than one hot folder shares the input id.
                var query = context.NHotFolders.Include(p => p.Input).SingleOrDefaultAsync(p => p.InputId == inputId); ;

                var hotfolder = await query;
                if (hotfolder != null)
                {
                    // The casts select the InputSettings members, which matters if the settings
                    // type hides them with its own Name or Folder.
                    hotfolder.Input.Name = ((InputSettings)noritsuHotFolderSettings).Name;
                    hotfolder.Input.Folder = ((InputSettings)noritsuHotFolderSettings).Folder;
                    hotfolder.Input.ArchiveMode = (byte)noritsuHotFolderSettings.DeleteMode;
                    hotfolder.Input.Options = (int)noritsuHotFolderSettings.OPTIONS;



                    try
                    {
                        await context.SaveChangesAsync();
                        return true;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                 
                }
            }
            return false;
        }


        /// <summary>
        /// Updates the resolution, crop, colour mode and archive mode of a PDF input. Returns false
        /// when no PDF has this input id, or when the save throws.
        /// </summary>
        public async Task<bool> UpdatePdfSettings(Guid id, IPdfSettings pdfSettings)
        {
            using (var context = new ImageFlowContext())
            {
                // FirstOrDefaultAsync takes the first match if several PDF rows share one input.
                var query = context.Pdfs.Include(p => p.Input).FirstOrDefaultAsync(p => p.Input.Id == id);

                var pdf = await query;
                if (pdf != null)
                {
                    pdf.Dpi = pdfSettings.Dpi;

                    pdf.Crop = (int)pdfSettings.Crop;

                    pdf.Input.ArchiveMode = (byte)pdfSettings.Delete;

                    pdf.Input.Name = pdfSettings.Name;
                    pdf.Input.Folder = pdfSettings.Folder;

                    pdf.Cm = (byte)pdfSettings.Cm.PdfCmMode;

                    try
                    {
                        await context.SaveChangesAsync();
                        return true;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }

                }
            }
            return false;
        }


        /// <summary>
        /// Writes the printer list and page settings for one SLD input inside a single transaction.
        /// Returns false when an exception escapes the outer try, and true otherwise, including
        /// when no input matches the id.
        /// </summary>
        public async Task<bool> SaveSldPrinters(Sld3000Data sld3000Settings)
        {
            var context = new ImageFlowContext();

            // Every write below runs in this transaction, so nothing is kept unless CommitAsync at
            // the end is reached.
            var transaction =await context.Database.BeginTransactionAsync();

            try
            {
                var inputQuery = context.Inputs.Where(p => p.Id == sld3000Settings.Id);

                var input =await inputQuery.FirstOrDefaultAsync();
                if (input != null)
                {
                    Output? output;
                    var outputQuery = context.Outputs
                        .Where(p => p.InputId == input.Id);

                    output = await outputQuery.FirstOrDefaultAsync();
                    if (output is null)
                    {
                        output = new Output
                        {
                            Input = input,
                            Id = Guid.NewGuid()
                        };

                        context.Outputs.Add(output);
                        // The new output is saved at once, inside the transaction, so that printer
                        // rows and the ImageParameters insert can refer to its Id.
                        await context.SaveChangesAsync();
                    }

                    var printersQuery = context.Printers
                        .Where(p => p.OutputId == output.Id);


                    var printers = await printersQuery.ToListAsync();

                    // Stored printers are matched to the incoming list by position. Surplus rows
                    // are removed from the end. For example, 5 stored and 3 incoming removes the
                    // last 2.
                    if(printers.Count > sld3000Settings.Printers.Count)
                    {
                        var excess =printers
                            .TakeLast(printers.Count-sld3000Settings.Printers.Count).ToList();

                        context.Printers.RemoveRange(excess);
                    }


                    Printer printer;
                    for (int i = 0; i < sld3000Settings.Printers.Count; i++)
                    {
                        // A new printer row is created for each position beyond those already
                        // stored. For example, 3 stored and 5 incoming adds 2.
                        if (printers.Count <= i)
                        {
                            printer = new Printer()
                            {
                                OutputId = output.Id,
                                Id = Guid.NewGuid()
                            };

                            var entry = await context.Printers.AddAsync(printer);
                        }
                        else
                        {
                            printer = printers[i];
                        }

                        printer.Folder = sld3000Settings.Printers[i].Folder;
                        printer.Name = sld3000Settings.Printers[i].Name;
                        printer.Crop = (int)sld3000Settings.Printers[i].Extent;
                        printer.Sld3kMode = (byte)sld3000Settings.Printers[i].Sld3000Mode;
                        printer.Gamma = sld3000Settings.Printers[i].Gamma;


                    }
                    try
                    {
                        await context.SaveChangesAsync();
                        output.ImageParameters?.Clear();

                        foreach (var page in sld3000Settings.Sld3000Pages)
                        {
                            // The interpolated value becomes a SQL parameter, not literal text
                            // inserted into the query.
                            var paramsQuery =  context
                                .ImageParameters
                                .FromSql($"SELECT * FROM ImageParameters WHERE Id = {page.ImageParametersId}");

                            var existingParams = await paramsQuery.FirstOrDefaultAsync();

                            if (existingParams == null)
                            {
                               // This raw insert runs only when no parameter row with this page's
                               // id exists, so an existing row is left as it is. When a page has
                               // no HotFolder, columns A to H are written as null.
                               await   context.Database.ExecuteSqlRawAsync("INSERT INTO ImageParameters (Id, A, B, C, D, E, F, G, H, InputId, OutputId) VALUES (HEX({0}), {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10})",
                                    page.ImageParametersId.ToString().ToUpper(),
                                    page.HotFolder?.ImageParams.A,
                                    page.HotFolder?.ImageParams.B,
                                    page.HotFolder?.ImageParams.C,
                                    page.HotFolder?.ImageParams.D,
                                    page.HotFolder?.ImageParams.E,
                                    page.HotFolder?.ImageParams.F,
                                    page.HotFolder?.ImageParams.G,
                                    page.HotFolder?.ImageParams.H,
                                    input.Id,
                                    output.Id);
                            }

                            var pagesQuery = context.Pages
                                .Include(p => p.Sld3000Page)
                                .Include(p => p.Input)
                                .Where(p => p.Sld3000Page.Sld3000DataId == sld3000Settings.Id && p.InputId == p.Id).OrderBy(p=>p.Sld3000Page.Index);

                            var pages = await pagesQuery.FirstOrDefaultAsync(p => p.Id == page.PageId);

                            if (pages != null)
                            {
                                // A missing Size stores 0 for width and height and null for Dpi.
                                pages.Width = page.Size?.Width ?? default;
                                pages.Height = page.Size?.Height ?? default;
                                pages.Dpi = page.Size?.Dpi ?? default;
                                pages.Input.ArchiveMode = (byte)sld3000Settings.ArchiveMode;

                                pages.Sld3000Page.Crop = page.ConfiguredSettings?.Print.Printer.Crop ?? default;
                                // A null cast to byte throws here, so ConfiguredSettings must be
                                // set for every page that matches.
                                pages.Sld3000Page.Sld3kMode = (byte)page.ConfiguredSettings?.Print.Printer.Sld3kMode;
                                pages.Sld3000Page.Rotate = page.ConfiguredSettings?.Rotate;
                                pages.Sld3000Page.Gamma = page.ConfiguredSettings?.Print.Printer.Gamma ?? default;
                                pages.Sld3000Page.Quantity = page.ConfiguredSettings?.Print.Quantity ?? default;
                                pages.Sld3000Page.PrinterNo = (byte)page.ConfiguredSettings?.Print.PrinterNo;


                                pages.Sld3000Page.PrintStringAutoConfigured = page.IsSldPrintStringConfigured;
                                pages.Sld3000Page.SldPrintString = page.SldPrintString;

                                // When the print string is configured, its options replace the
                                // archive mode set above, and they also set the Dpi and
                                // transparency options.
                                if (page.IsSldPrintStringConfigured == true)
                                {
                                    pages.Input.ArchiveMode = (byte)sld3000Settings.ArchiveMode;
                                    pages.Input.ArchiveMode = (byte)(page.PrintString?.Options.Delete);
                                    pages.Input.DeleteInputZip = page.PrintString?.Options.DeleteInputLfd == true ? true : false;
                                    pages.Dpi = page.PrintString?.Options.Dpi;
                                    pages.Sld3000Page.RemoveTransparency = page.PrintString?.Options.RemoveTransparency;
                                }
                            }
                        }

                        // The visibility of every page for this data id is reset first. The loop
                        // below then marks only the pages in the incoming list as visible.
                        var tasks = new List<Task>();

                        foreach (var sldPage in context.Sld3000Pages
                            .Where(p => p.Sld3000DataId == sld3000Settings.Id)
                            .OrderBy(p => p.Index))
                        {
                             sldPage.IsVisible = false;
                            tasks.Add(context.SaveChangesAsync());
                        }
                        await Task.WhenAll(tasks);

                        // Each incoming PageId must have a stored Sld3000Page row, or the
                        // assignment that follows throws.
                        foreach (var page in sld3000Settings.Sld3000Pages.OrderBy(p => p.Index))
                        {
                            var sldPageQuery = context.Sld3000Pages
                            .Where(p => p.PageId == page.PageId);
                            var sldPage = await sldPageQuery.FirstOrDefaultAsync();
                               sldPage.IsVisible = true;
                        }

                        try
                        {
                            await context.SaveChangesAsync();

                            await transaction.CommitAsync();
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    catch(Exception ex) 
                    {

                    }

                }
                return true;
            }
            catch(Exception ex) 
            {
               
            }
            finally
            {
                // Disposing the transaction without a commit rolls back all the writes above.
                if (transaction != null)
                {
                    await transaction.DisposeAsync();
                }
            }
            return false;
        }
    }
}

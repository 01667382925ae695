/*
 * Writes edited hot folder and PDF input settings back to the database. Each method opens its own
 * context, loads one record with its linked Input row, copies the new values onto both and saves.
 * The result is true only when a matching record was found and the save did not throw, so a
 * missing record and a failed save both return false.
 */
using IfCommonData.InputOutputSettings;
using static IfCommonData.Pdf.PdfCommonSettings;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IfCommonData.IImageflowData
    {
        public async Task<bool> UpdateHotFolderSettings(Guid inputId, NoritsuHotFolderSettings noritsuHotFolderSettings)
        {
            using (var context = new ImageFlowContext())
            {
                // This lookup runs outside the try, so two hot folders sharing this InputId make
                // SingleOrDefaultAsync throw to the caller instead of returning false.
                var hotfolder = await context.NHotFolders.Include(p => p.Input).SingleOrDefaultAsync(p => p.InputId == inputId);
                if (hotfolder != null)
                {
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


        public async Task<bool> SavePdfSettings(Guid id, IPdfSettings pdfSettings)
        {
            using (var context = new ImageFlowContext())
            {
                // Matches through the linked Input's Id and takes the first PDF record if several
                // share it, so duplicates do not throw here.
                var pdf = await context.Pdfs.Include(p => p.Input).FirstOrDefaultAsync(p => p.Input.Id == id);
                if (pdf != null)
                {
                    pdf.Dpi = pdfSettings.Dpi;

                    pdf.Crop = (int)pdfSettings.Crop;

                    // Enum settings are stored as their numeric values: the delete mode as a byte
                    // in ArchiveMode, as the hot folder method also does.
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


    }
}

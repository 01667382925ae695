/*
 * Saves output, printer and hot-folder settings for the partial DataV66 class, with each method
 * opening its own ImageFlowContext. SaveSldSettings creates or updates an Output row and then
 * reconciles the printer rows against the incoming list, all inside one transaction. The two
 * hot-folder setters load a row by input Id together with its Input, copy the same fields into it
 * and save. When a save throws, the method returns false instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;


#pragma warning disable CS8618


namespace ImageFlowData66.Data
{
    public partial class DataV66 : IfCommonData.IImageflowData
    {      
        public async Task<bool> SaveSldSettings(IfCommonData.Sld.SldData sldSettings)
        {           
            await using var db = new ImageFlowContext();
            await using var transaction = await db.Database.BeginTransactionAsync();

            // The Output is matched on sldSettings.Id. SingleOrDefaultAsync throws if two rows
            // match, and that happens outside the try, so it is not turned into false.
            Output? output = await db.Outputs
           .SingleOrDefaultAsync(p => p.Id == sldSettings.Id);

            if (output == null)
            {
                output = new Output() { Id = sldSettings.Id};
                db.Outputs.Add(output);
            }

            output.Name = sldSettings.Name;
            output.PcName = sldSettings.IpAddress;

            // Existing printers are selected by sldSettings.OutputId, not by the Output row's Id.
            List<Printer> deletePrinters = await db.Printers
           .Where(p => p.OutputId == sldSettings.OutputId).ToListAsync();

            foreach (Printer printer in deletePrinters) 
            {
                // A stored printer is kept only when an incoming setting matches both its name and
                // its Id. For example, a printer with Id 5 that is renamed from A to B fails this
                // test. If two incoming settings match, SingleOrDefault throws.
                IfCommonData.Sld.SldPrinterSetting? existPrinter = sldSettings.SldPrinterSettings
                   .SingleOrDefault
                   (p => p.PrinterName == printer.PrinterName 
                    && p.Id == printer.Id);

                if (existPrinter == null) 
                {

                    db.Printers.Remove(printer);
                }
            }
            

            foreach (IfCommonData.Sld.SldPrinterSetting sldPrinter in sldSettings.SldPrinterSettings) 
            {
                // The lookup is by Id over all printers, not only those under this OutputId. Only
                // newly created printers receive the settings' OutputId.
                Printer? printer = await db.Printers.SingleOrDefaultAsync(p => p.Id == sldPrinter.Id);
                if (printer == null) 
                {
                    printer = new Printer();
                    printer.Id = sldPrinter.Id;
                    printer.OutputId = sldSettings.OutputId;
                    db.Printers.Add(printer);
                }
                printer.PrinterName = sldPrinter.PrinterName;
                printer.PrinterModel = sldPrinter.PrinterModel;                                    
            }

            try
            {                    
                // All queued removals, additions and updates are written first, then committed. If
                // the save throws, the transaction is rolled back and false is returned.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                return true;
            }
            catch (Exception)
            {                   
                await transaction.RollbackAsync();
                return false;
            }
        }

        public async Task<bool> SetHotFolderSettingsAsync(Guid inputId, IfCommonData.InputOutputSettings.HotFolderSettings hotFolderSettings)
        {
            using var db = new ImageFlowContext();
            // Include loads the related Input, so its Name and ArchiveMode can be changed in the
            // same save.
            HotFolder? hot = await db.HotFolders.Include(p => p.Input)
                .SingleOrDefaultAsync(p => p.InputId == inputId);
            // An input without a hot folder row returns false and nothing is saved.
            if (hot == null) { return false; }
            hot.Input.Name = hotFolderSettings.Name;
            // The enum values are stored as bytes.
            hot.SortMode = (byte)hotFolderSettings.SortMode;
            hot.SortOrder = (byte)hotFolderSettings.SortOrder;
            hot.WaitTime = hotFolderSettings.WaitTime;
            hot.Input.ArchiveMode = GetArchiveMode(hotFolderSettings.ArchiveMode);
            try
            {
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> SetHotFolderSizeSettingsAsync(Guid inputId, IfCommonData.InputOutputSettings.HotFolderSettings hotFolderSettings)
        {
            using var db = new ImageFlowContext();
            // Same steps as SetHotFolderSettingsAsync, applied to the HotFolderSizes table.
            HotFolderSize? hot = await db.HotFolderSizes.Include(p => p.Input)
                .SingleOrDefaultAsync(p => p.InputId == inputId);
            // An input without a HotFolderSizes row returns false.
            if (hot == null) { return false; }
            hot.Input.Name = hotFolderSettings.Name;
            hot.SortMode = (byte)hotFolderSettings.SortMode;
            hot.SortOrder = (byte)hotFolderSettings.SortOrder;
            hot.WaitTime = hotFolderSettings.WaitTime;
            hot.Input.ArchiveMode = GetArchiveMode(hotFolderSettings.ArchiveMode);
            try
            {
                // Any exception on save is reported as false.
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

    }
}

using IfCommonData;
using IfCommonData.Color;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using IfCommonData.Printer;
using IfCommonData.WinPrinter;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IImageflowData
    {


        /// <summary>
        /// Copies every stored page field into the view model. It is static so that EF Core can
        /// call it in the final Select of a query, where it runs on the client after the rows are
        /// read.
        /// </summary>
        private static WinPrinterPageViewData GetWinPrinterPageSetting(WinPrinterPage pageSetting)
        {
            return new()
            {
                WinPrinterId = pageSetting.WinPrinterId,
                DevModeBytes = pageSetting.DevModeBytes,
                Id = pageSetting.Id,
                Name = pageSetting.Name,
                Width96 = pageSetting.Width96,
                Height96 = pageSetting.Height96,
                RealWidth96 = pageSetting.RealWidth96,
                RealHeight96 = pageSetting.RealHeight96,
                Duplex = pageSetting.Duplex,
                Borderless = pageSetting.Borderless,
                Dpi = pageSetting.Dpi,
                PageNumber = pageSetting.PageNumber,
                ImageHeightIn = pageSetting.ImageHeightIn,
                ImageWidthIn = pageSetting.ImageWidthIn,
                Schema = pageSetting.Schema
            };
        }



        /// <summary>
        /// Gets printersettings
        /// </summary>
        /// <param name="outputId"></param>
        /// <returns></returns>
        public async Task<IfCommonData.WinPrinter.WinPrinterSetting?> WinprinterSettingAsync(Guid outputId)
        {
            // Reads the printer header and its pages in two separate queries on the same context.
            // The Includes are ignored because the Select projects into a new type.
            await using var db_2 = new ImageFlowContext();
            var winprinter = await db_2.WinPrinters
              .Include(p => p.WinPrinterPages)
              .Include(p => p.Output)
              .Select(p => new WinPrinterSetting
              {
                  OutputId = p.OutputId,
                  MinilabName = p.Output.Name,
                  IsEnabled = p.Output.IsEnabled,
                  OrderPrintType = p.OrderPrintType,
                  PrintMode = p.PrintMode,
                  PrinterName = p.PrinterName ?? String.Empty
              }
              ).FirstOrDefaultAsync(p => p.OutputId == outputId);
            // Returns null when no printer belongs to this output, so callers never get a setting
            // with an empty page list for an unknown output.
            if (winprinter is null)
                return null;
            // WinPrinterId is compared with the output id, so a page's WinPrinterId holds the
            // OutputId of its printer.
            var pagesettings = await db_2.WinPrinterPages.Where(p => p.WinPrinterId == outputId).Select(p => GetWinPrinterPageSetting(p)).ToListAsync();
            foreach (var page in pagesettings)
            {
                winprinter.Pages.Add(page);
            }
            return winprinter;
        }



        /// <summary>
        /// Returns the smallest positive page number not yet used by any page of any printer. For
        /// example, numbers {1, 2, 4} give 3, and an empty table gives 1.
        /// </summary>
        public async Task<int> GetNextPageNumber()
        {
            await using ImageFlowContext sldDataEntities = new ImageFlowContext();

            // The sort is not needed for the result, because Contains scans the whole list.
            var numbers = await sldDataEntities.WinPrinterPages
                .OrderBy(p => p.PageNumber)
                .Select(p => p.PageNumber).ToListAsync();
            int nextNumber = 0;
            // Counting starts at 1, so 0 and negative numbers are never handed out.
            do
            {
                nextNumber++;
            }
            while (numbers.Contains(nextNumber));
            return nextNumber;
        }



        /// <summary>
        /// Adds or edits a winprinter page.
        /// </summary>
        /// <param name="outputId"></param>
        /// <param name="pageViewData"></param>
        /// <returns></returns>
        public async Task<bool> AddEditWinPrinterPageAsync(Guid outputId, WinPrinterPageViewData pageViewData)
        {

            await using (var db = new ImageFlowContext())
            {

                // Returns false when the output has no printer, and nothing is written.
                var winprinter = await db.WinPrinters.FirstOrDefaultAsync(p => p.OutputId == outputId);
                if (winprinter == null)
                    return false;

                // An existing page is found by Name across all printers, not only this output's
                // printer. A page with the same name under another printer is updated in place and
                // is not moved.
                var winprinterpage = await db.WinPrinterPages.FirstOrDefaultAsync(p => p.Name == pageViewData.Name);
                if (winprinterpage == null)
                {
                    // Id and Name are set only when the page is created. Editing an existing page
                    // keeps its stored Id.
                    winprinterpage = new WinPrinterPage { Id = pageViewData.Id, Name = pageViewData.Name };
                    winprinter.WinPrinterPages.Add(winprinterpage);
                }
                // Every field below is overwritten on both add and edit, so null values in the
                // view data clear the stored values.
                winprinterpage.DevModeBytes = pageViewData.DevModeBytes;
                winprinterpage.Width96 = pageViewData.Width96;
                winprinterpage.Height96 = pageViewData.Height96;
                winprinterpage.RealWidth96 = pageViewData.RealWidth96;
                winprinterpage.RealHeight96 = pageViewData.RealHeight96;
                winprinterpage.Borderless = pageViewData.Borderless;
                winprinterpage.Duplex = pageViewData.Duplex;
                winprinterpage.Dpi = pageViewData.Dpi;
                winprinterpage.PageNumber = pageViewData.PageNumber;
                winprinterpage.ImageHeightIn = pageViewData.ImageHeightIn;
                winprinterpage.ImageWidthIn = pageViewData.ImageWidthIn;
                winprinterpage.Schema = pageViewData.Schema;
                // One SaveChanges call inserts or updates the page. Exceptions are not caught here
                // and reach the caller.
                await db.SaveChangesAsync();
            }
            return true;
        }

        public async Task<bool> DeleteWinPrinterPageAsync(Guid pageId)
        {
            await using (var db = new ImageFlowContext())
            {
                // Returns false when no page has this id, and also when the delete fails to save.
                var winprinterpage = await db.WinPrinterPages.FirstOrDefaultAsync(p => p.Id == pageId);
                if (winprinterpage == null)
                    return false;
                db.WinPrinterPages.Remove(winprinterpage);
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
        }

        public async Task<bool> DeleteWinPrinterPageAsync(Guid id, WinPrinterPageViewData pageViewData)
        {
            await using (var db = new ImageFlowContext())
            {
                // SingleOrDefault throws if more than one printer row has this OutputId. That
                // exception is outside the try block and reaches the caller.
                var winprinter = await db.WinPrinters.SingleOrDefaultAsync(p => p.OutputId == id);
                if (winprinter is null)
                    return false;
                // The page is found by Name alone, as in AddEditWinPrinterPageAsync, so the output
                // id only checks that the printer exists.
                var winprinterpage = await db.WinPrinterPages.FirstOrDefaultAsync(p => p.Name == pageViewData.Name);
                if (winprinterpage is null)
                    return false;
                db.WinPrinterPages.Remove(winprinterpage);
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
        }

        public async Task<bool> SaveImageSizeAsync(Guid id, double? widthIn, double? heightIn)
        {
            await using (var db = new ImageFlowContext())
            {
                var winprinterpage = await db.WinPrinterPages.FirstOrDefaultAsync(p => p.Id == id);
                if (winprinterpage is null)
                    return false;

                // Null widths or heights are stored as given, which clears the saved image size.
                winprinterpage.ImageWidthIn = widthIn;
                winprinterpage.ImageHeightIn = heightIn;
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
        }


        public async Task<Dictionary<string, string>> WinPrinterChannels(Guid outputId)
        {
            await using ImageFlowContext sldDataEntities = new ImageFlowContext();

            // Sizes are returned in the 96 units of the page, keyed by page number, and are
            // converted to one string by LookupTableconverter.
            var sizings = await sldDataEntities.WinPrinterPages
                .Where(p => p.WinPrinterId == outputId)
                .Select(p => new WinPrinterSizing
                {
                    PageNumber = p.PageNumber,
                    Width = p.Width96,
                    Height = p.Height96,
                    RealHeight = p.RealHeight96,
                    RealWidth = p.RealWidth96
                }).ToListAsync();

            // Each channel becomes ten pipe-separated fields in this fixed order: page number,
            // channel, options, paper type, red, green, blue, hue, lightness, saturation. Readers
            // split on the pipe by position, so the order must not change.
            var colorPrintChannels = await sldDataEntities.ColorPrinttoChannels
                .Where(p => p.OutputId == outputId)
                .Select(p => $"{p.PageNumber}|{p.Channel}|{p.Options}|{p.PaperTypeNr}|{p.Red}|{p.Green}|{p.Blue}|{p.Hue}|{p.Lightness}|{p.Saturation}")
                .ToListAsync();

            // Channel entries are joined with semicolons under ChannelsKey. If the output has no
            // channels, the value is the result of joining an empty list.
            return new Dictionary<string, string> {
        {PrintChannelKeys.ChannelsKey, colorPrintChannels.JoinSemicolon() },
        { PrintChannelKeys.SizingsKey, LookupTableconverter.GetSizingsString(sizings) }
    };

        }

        public async Task<IImageflowData.WinPrintSetting> GetWinPrintSettings(Guid channelId)
        {
            await using (ImageFlowContext sldDataEntities = new ImageFlowContext())
            {
                // PrintMode 1 means images are converted, and OrderPrintType 1 means horizontal
                // printing. Every other value reads as false.
                var winprintsettings = await sldDataEntities.WinPrinters.Where(p => p.OutputId == channelId)
                .Select(p => new IImageflowData.WinPrintSetting
                {
                    NumberCopiesPerOrder = p.NumberCopiesPerOrder,
                    DoConvertImages = p.PrintMode == 1,
                    NumberOfOrders = p.NumberOfOrders,
                    IsHorizontalPrint = p.OrderPrintType == 1,
                    PrinterName = p.PrinterName,
                    OutputName = p.Output.Name
                }).FirstOrDefaultAsync();
                // FirstOrDefaultAsync gives null when the output has no printer row.
                return winprintsettings;
            }
        }




        /// <summary>
        /// Only the DPOF variant is stored, in Outputs.Options: 1 for Extended and 0 otherwise. The
        /// name and folder in the settings are not written here.
        /// </summary>
        public async Task<Guid?> AddDpofOutputAsync(Guid id, DpofSettings dpofViewData)
        {
            await using var db = new ImageFlowContext();
            var exist = await db.Outputs.FindAsync(id);
            if (exist is null)
                return null;
            exist.Options = dpofViewData.DpofId == DpofIdEnum.Extended ? 1 : 0;
            await db.SaveChangesAsync();
            // Returns null when the output does not exist.
            return exist.Id;
        }

        public async Task<DpofSettings?> GetDpofSettingsAsync(Guid id)
        {
            await using var db = new ImageFlowContext();
            // Options is read back through GetDpofIdEnum, so any value other than 1 reads as
            // Normal.
            return await db.Outputs.Where(p => p.Id == id).Select(p => new DpofSettings { OutputId = p.Id, Name = p.Name, Folder = p.Folder, DpofId = GetDpofIdEnum(p.Options) })
            .FirstOrDefaultAsync();
        }


        /// <summary>
        /// Any database exception is turned into false, the same result as a normal DPOF output or
        /// a missing one.
        /// </summary>
        public async Task<bool> GetDpofExtendedAsync(Guid id)
        {

            try
            {
                await using var db = new ImageFlowContext();
                var dpofId = GetDpofIdEnum(await db.Outputs
                      .Where(p => p.Id == id).Select(p => p.Options)
                      .FirstOrDefaultAsync());

                return dpofId == DpofIdEnum.Extended;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only an Options value of exactly 1 means Extended. Null, 0 and every other number mean
        /// Normal.
        /// </summary>
        private static DpofIdEnum GetDpofIdEnum(int? options)
        {
            return options.HasValue && options.Value == 1 ? DpofIdEnum.Extended : DpofIdEnum.Normal;
        }



        /// <summary>
        /// Keys are matched against Setting1. New keys get a fresh Guid, and existing rows get only
        /// their Value replaced.
        /// </summary>
        public async Task<bool> SaveSettingsAsync(Dictionary<string, string> settings)
        {
            await using var db = new ImageFlowContext();
            foreach (var setting in settings)
            {
                var sett = db.Settings.Where(p => p.Setting1 == setting.Key).FirstOrDefault();
                if (sett is null)
                {
                    sett = new Setting
                    {
                        Id = Guid.NewGuid(),
                        Setting1 = setting.Key
                    };
                    await db.Settings.AddAsync(sett);
                }
                sett.Value = setting.Value;
            }
            // All changes are saved in one SaveChanges call, so a failure saves none of the
            // settings and returns false.
            try
            {
                await db.SaveChangesAsync();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets settings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool GetSettings(out Dictionary<string, string> settings)
        {
            // The dictionary is created before the query, so callers always get a non-null
            // dictionary. After a failure it may hold the entries added before the error.
            settings = new();
            try
            {
                using var db = new ImageFlowContext();
                foreach (var sett in db.Settings)
                {
                    // Add throws on a repeated key, so two rows with the same Setting1 make the
                    // whole call return false.
                    settings.Add(sett.Setting1, sett.Value);
                }

            }
            catch (Exception)
            {

                return false;
            }
            return true;
        }






        /// <summary>
        /// Inserts an empty hot folder row for the input. Returns null instead of throwing when the
        /// save fails.
        /// </summary>
        private HotFolder? AddHotFolder(Guid id)
        {
            using (ImageFlowContext db = new())
            {
                var hotFolder = new HotFolder { InputId = id };
                db.HotFolders.Add(hotFolder);
                try
                {
                    db.SaveChanges();
                    return hotFolder;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps a DeleteMode to its stored archive byte: Delete is 1, OneYear 2, TwoYears 3,
        /// Forever 4, and anything else 0. SetArchiveMode is the reverse mapping.
        /// </summary>
        private byte GetArchiveMode(DeleteMode deleteMode) => deleteMode switch
        {
            DeleteMode.Delete => 1,
            DeleteMode.OneYear => 2,
            DeleteMode.TwoYears => 3,
            DeleteMode.Forever => 4,
            _ => 0
        };

        /// <summary>
        /// Null and unknown bytes read as None, so a value read and written back through these two
        /// methods can only become 0.
        /// </summary>
        public DeleteMode SetArchiveMode(byte? deleteSetting) =>
            deleteSetting switch
            {
                0 => DeleteMode.None,
                1 => DeleteMode.Delete,
                2 => DeleteMode.OneYear,
                3 => DeleteMode.TwoYears,
                4 => DeleteMode.Forever,
                _ => DeleteMode.None,
            };

        public async Task<bool> SetHotFolderSettingsAsync(Guid inputId, HotFolderSettings hotFolderSettings)
        {
            try
            {
                await using ImageFlowContext db = new();
                var hotfolder = await db.HotFolders.FirstOrDefaultAsync(p => p.InputId == inputId);
                // A missing row is inserted and saved first, so the settings are then written as
                // an update of that new row.
                if (hotfolder == null)
                {
                    hotfolder = new HotFolder { InputId = inputId };
                    db.HotFolders.Add(hotfolder);
                    db.SaveChanges();
                }

                // Only these fields are written. The colour and trailer fields stay as they are
                // and are set by AddHotFolderSettings.
                hotfolder.WaitTime = hotFolderSettings.WaitTime;
                hotfolder.SupportJobTicket = hotFolderSettings.SupportJobticket;
                hotfolder.SpecificJobticket = hotFolderSettings.SpecificJobticket;
                hotfolder.JobTicket = hotFolderSettings.Jobticket;
                hotfolder.FilterMedia = hotFolderSettings.FilterOnMedia;
                hotfolder.AuditTrail = hotFolderSettings.AuditTrail;
                hotfolder.Delete = hotFolderSettings.DeleteImages;
                hotfolder.Barcode = hotFolderSettings.LastBarcode;
                hotfolder.Season = hotFolderSettings.Season;
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        public async Task<bool> SetHotFolderSizeSettingsAsync(Guid inputId, HotFolderSettings hotFolderSettings)
        {
            try
            {
                await using ImageFlowContext db = new();
                // Same create-then-update order as SetHotFolderSettingsAsync, but on the size hot
                // folder table, which also stores IgnoreLastBlock.
                var hotfolder = await db.HotFolderSizes.FirstOrDefaultAsync(p => p.InputId == inputId);
                if (hotfolder == null)
                {
                    hotfolder = new HotFolderSize { InputId = inputId };
                    db.HotFolderSizes.Add(hotfolder);
                    db.SaveChanges();
                }

                hotfolder.WaitTime = hotFolderSettings.WaitTime;
                hotfolder.SupportJobTicket = hotFolderSettings.SupportJobticket;
                hotfolder.SpecificJobticket = hotFolderSettings.SpecificJobticket;
                hotfolder.JobTicket = hotFolderSettings.Jobticket;
                hotfolder.FilterOnMedia = hotFolderSettings.FilterOnMedia;
                hotfolder.AuditTrail = hotFolderSettings.AuditTrail;
                hotfolder.Delete = hotFolderSettings.DeleteImages;
                hotfolder.IgnoreLastblock = hotFolderSettings.IgnoreLastBlock;
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }


        public async Task<Guid?> AddHotFolderSettings(Guid id, HotFolderSettings hotFolderSettings)
        {
            await using ImageFlowContext db = new();

            // Takes the first hot folder of the input. Returns null when the input or its hot
            // folder is missing, and never creates one.
            HotFolder? hotFolder = (from p in db.Inputs
                                    where p.Id == id
                                    from u in p.HotFolders
                                    select u).FirstOrDefault();
            if (hotFolder is null)
                return null;

            hotFolder.WaitTime = hotFolderSettings.WaitTime;
            hotFolder.SupportJobTicket = hotFolderSettings.SupportJobticket;
            hotFolder.SpecificJobticket = hotFolderSettings.SpecificJobticket;
            hotFolder.JobTicket = hotFolderSettings.Jobticket;
            hotFolder.FilterMedia = hotFolderSettings.FilterOnMedia;
            hotFolder.AuditTrail = hotFolderSettings.AuditTrail;
            hotFolder.Delete = hotFolderSettings.DeleteImages;
            hotFolder.Barcode = hotFolderSettings.LastBarcode;
            hotFolder.Season = hotFolderSettings.Season;
            hotFolder.Diffusion = hotFolderSettings.Diffusion;
            hotFolder.Yellow = hotFolderSettings.Yellow;
            hotFolder.Magenta = hotFolderSettings.Magenta;
            hotFolder.Cyan = hotFolderSettings.Cyan;
            hotFolder.ColorCorrection = hotFolderSettings.ColorCorrection;
            hotFolder.AntiScratch = hotFolderSettings.AntiScratch;
            hotFolder.TrailerCode = hotFolderSettings.TrailerCode;
            // Plain hot folders always store IgnoreLastblock as false, whatever the settings say.
            hotFolder.IgnoreLastblock = false;
            await db.SaveChangesAsync();
            return hotFolder.InputId;
        }

        public async Task<Guid?> AddHotFolderSizeSettings(Guid id, HotFolderSettings hotFolderSettings)
        {
            await using ImageFlowContext db = new();

            // Returns null when the input has no size hot folder, and never creates one.
            HotFolderSize? hotFolder = (from p in db.Inputs
                                        where p.Id == id
                                        from u in p.HotFolderSizes
                                        select u).FirstOrDefault();
            if (hotFolder is null)
                return null;

            hotFolder.WaitTime = hotFolderSettings.WaitTime;
            hotFolder.SupportJobTicket = hotFolderSettings.SupportJobticket;
            hotFolder.SpecificJobticket = hotFolderSettings.SpecificJobticket;
            hotFolder.JobTicket = hotFolderSettings.Jobticket;
            hotFolder.FilterOnMedia = hotFolderSettings.FilterOnMedia;
            hotFolder.AuditTrail = hotFolderSettings.AuditTrail;
            hotFolder.Delete = hotFolderSettings.DeleteImages;
            hotFolder.IgnoreLastblock = hotFolderSettings.IgnoreLastBlock;
            await db.SaveChangesAsync();
            return hotFolder.InputId;
        }



        public async Task<HotFolderSettings?> GetHotFolderSettings(Guid id)
        {
            await using ImageFlowContext db = new();

            // Builds one result per output of the input and keeps the output with the highest Id
            // in Guid sort order. An input without any output gives null even when a hot folder
            // row exists.
            var setting = await (from p in db.Inputs
                                 where p.Id == id
                                 from u in p.Output
                                 orderby u.Id descending
                                 select new HotFolderSettings()
                                 {
                                     // Each SingleOrDefault assumes at most one hot folder per
                                     // input. The null-forgiving operator only silences the
                                     // compiler, and the database query decides what a missing row
                                     // yields.
                                     ChannelId = u.Id,
                                     WaitTime = p.HotFolders.SingleOrDefault()!.WaitTime,
                                     SupportJobticket = p.HotFolders.SingleOrDefault()!.SupportJobTicket,
                                     SpecificJobticket = p.HotFolders.SingleOrDefault()!.SpecificJobticket,
                                     Jobticket = p.HotFolders.SingleOrDefault()!.JobTicket,
                                     FilterOnMedia = p.HotFolders.SingleOrDefault()!.FilterMedia,
                                     AuditTrail = p.HotFolders.SingleOrDefault()!.AuditTrail,
                                     DeleteImages = p.HotFolders.SingleOrDefault()!.Delete,
                                     LastBarcode = p.HotFolders.SingleOrDefault()!.Barcode,
                                     Season = p.HotFolders.SingleOrDefault()!.Season,
                                     LiftCleanOutput = new HotFolderNameOutput
                                     {
                                         SelectedId = u.Id,
                                         SelectedDeliveryContainer = u.DpLocation,
                                         SelectedItem = u.PrintQueue,
                                         SelectedOutputType = u.OutputType,
                                     },
                                     Diffusion = p.HotFolders.SingleOrDefault()!.Diffusion,
                                     Yellow = p.HotFolders.SingleOrDefault()!.Yellow,
                                     Magenta = p.HotFolders.SingleOrDefault()!.Magenta,
                                     Cyan = p.HotFolders.SingleOrDefault()!.Cyan,
                                     ColorCorrection = p.HotFolders.SingleOrDefault()!.ColorCorrection,
                                     AntiScratch = p.HotFolders.SingleOrDefault()!.AntiScratch,
                                     TrailerCode = p.HotFolders.SingleOrDefault()!.TrailerCode,
                                     IgnoreLastBlock = false
                                 }).FirstOrDefaultAsync();

            return setting;
        }



        public async Task<HotFolderSettings?> GetHotFolderSizeSettings(Guid id)
        {
            await using ImageFlowContext db = new();

            // Same output selection as GetHotFolderSettings, but the fields come from the size hot
            // folder table.
            var h = await (from p in db.Inputs
                           where p.Id == id
                           from u in p.Output
                           orderby u.Id descending
                           select new HotFolderSettings()
                           {
                               ChannelId = u.Id,
                               WaitTime = p.HotFolderSizes.SingleOrDefault()!.WaitTime,
                               SupportJobticket = p.HotFolderSizes.SingleOrDefault()!.SupportJobTicket,
                               SpecificJobticket = p.HotFolderSizes.SingleOrDefault()!.SpecificJobticket,
                               Jobticket = p.HotFolderSizes.SingleOrDefault()!.JobTicket,
                               FilterOnMedia = p.HotFolderSizes.SingleOrDefault()!.FilterOnMedia,
                               AuditTrail = p.HotFolderSizes.SingleOrDefault()!.AuditTrail,
                               DeleteImages = p.HotFolderSizes.SingleOrDefault()!.Delete ?? false,
                               IgnoreLastBlock = p.HotFolderSizes.SingleOrDefault()!.IgnoreLastblock,
                               LiftCleanOutput = new HotFolderNameOutput
                               {
                                   SelectedId = u.Id,
                                   SelectedDeliveryContainer = u.DpLocation,
                                   SelectedItem = u.PrintQueue,
                                   SelectedOutputType = u.OutputType,
                               }
                           }).FirstOrDefaultAsync();
            return h;
        }

        public async Task<HotfolderSort> GetHotFolderSizeSort(Guid id)
        {
            byte items;
            await using ImageFlowContext db = new();
            // SingleOrDefault throws if the input has more than one size hot folder.
            var h = await db.HotFolderSizes.Where(p => p.InputId == id).SingleOrDefaultAsync();
            if (h is null)
                return HotfolderSort.None;

            items = h.SortOption ?? 0;
            // SortOption 0 or null means None, 1 means Name, and any other value means
            // CreationTime.
            return items == 0 ? HotfolderSort.None : h.SortOption == 1 ? HotfolderSort.Name : HotfolderSort.CreationTime;
        }



        /// <summary>
        /// Looks up the hot folder by input name, not id, and takes the first match. The wait time
        /// is 10 when no row exists or WaitTime is null.
        /// </summary>
        public int GetHotFolderWaitTime(string name)
        {
            int waitTime = 10;
            using (ImageFlowContext db = new())
            {
                HotFolder? hotFolder = (from p in db.HotFolders where p.Input.Name == name select p).FirstOrDefault();

                if (hotFolder is not null)
                {
                    waitTime = hotFolder.WaitTime ?? 10;
                    return waitTime;

                }
                else
                {
                    return waitTime;
                }

            }
        }

        /// <summary>
        /// Same lookup and default of 10 as GetHotFolderWaitTime, on the size hot folder table.
        /// </summary>
        public int GetHotFolderSizeWaitTime(string name)
        {
            int waitTime = 10;
            using (var db = new ImageFlowContext())
            {
                HotFolderSize? hotFolder = (from p in db.HotFolderSizes where p.Input.Name == name select p).FirstOrDefault();

                if (hotFolder is not null)
                {
                    waitTime = hotFolder.WaitTime ?? 10;
                    return waitTime;

                }
                else
                {
                    return waitTime;
                }

            }
        }




        public DeleteMode GetInputDelete(Guid id)
        {
            byte result;
            using (var db = new ImageFlowContext())
            {
                Input? input = (from p in db.Inputs where p.Id == id select p).FirstOrDefault();

                // A missing input or a null ArchiveMode both give 0 before the mapping below.
                result = input?.ArchiveMode ?? 0;
            }

            // Unknown bytes map to Delete here, unlike SetArchiveMode, which maps them to None.
            return result switch
            {
                ModesNoritsu.None => DeleteMode.None,
                ModesNoritsu.Delete => DeleteMode.Delete,
                ModesNoritsu.OneYear => DeleteMode.OneYear,
                ModesNoritsu.TwoYears => DeleteMode.TwoYears,
                ModesNoritsu.Eternal => DeleteMode.Forever,
                _ => DeleteMode.Delete,
            };
        }

        public bool SetInputDelete(Guid name, DeleteMode delete)
        {
            using (var db = new ImageFlowContext())
            {
                Input? input = (from p in db.Inputs where p.Id == name select p).FirstOrDefault();
                if (input is not null)
                {
                    // The enum is cast straight to a byte rather than passed through
                    // GetArchiveMode, so the stored number is the underlying value of DeleteMode.
                    input.ArchiveMode = (byte)delete;
                }
                // If the input does not exist, nothing changes, the save succeeds, and the method
                // returns true.
                try
                {
                    db.SaveChanges();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }



        public async Task<Guid?> AddNoritsuHotFolderSettings(Guid id, NoritsuHotFolderSettings noritsuHotFolderSettings)
        {
            await using ImageFlowContext db = new();
            // Takes the first lab-device hot folder of the input. Returns null when it is missing,
            // and never creates one.
            var nhotfolder = await (from p in db.Inputs
                                    where p.Id == id
                                    from u in p.NHotFolders
                                    select u).FirstOrDefaultAsync();
            if (nhotfolder is null)
                return null;
            nhotfolder.Device1Active = noritsuHotFolderSettings.Device1Active;
            nhotfolder.Device1Alternative = noritsuHotFolderSettings.Device1Alternative;
            nhotfolder.Device1Hfs = noritsuHotFolderSettings.Device1Hfs;
            nhotfolder.Device1Printer = noritsuHotFolderSettings.Device1Printer;
            nhotfolder.Device1WaitOnBlock = noritsuHotFolderSettings.Device1WaitBlock;
            nhotfolder.Device2Active = noritsuHotFolderSettings.Device2Active;
            nhotfolder.Device2Alternative = noritsuHotFolderSettings.Device2Alternative;
            nhotfolder.Device2Hfs = noritsuHotFolderSettings.Device2Hfs;
            nhotfolder.Device2Printer = noritsuHotFolderSettings.Device2Printer;
            nhotfolder.Device2WaitOnBlock = noritsuHotFolderSettings.Device2WaitBlock;
            nhotfolder.Device3Active = noritsuHotFolderSettings.Device3Active;
            nhotfolder.Device3Alternative = noritsuHotFolderSettings.Device3Alternative;
            nhotfolder.Device3Hfs = noritsuHotFolderSettings.Device3Hfs;
            nhotfolder.Device3Printer = noritsuHotFolderSettings.Device3Printer;
            nhotfolder.Device3WaitOnBlock = noritsuHotFolderSettings.Device3WaitBlock;
            nhotfolder.Device4Active = noritsuHotFolderSettings.Device4Active;
            nhotfolder.Device4Alternative = noritsuHotFolderSettings.Device4Alternative;
            nhotfolder.Device4Hfs = noritsuHotFolderSettings.Device4Hfs;
            nhotfolder.Device4Printer = noritsuHotFolderSettings.Device4Printer;
            nhotfolder.Device4WaitOnBlock = noritsuHotFolderSettings.Device4WaitBlock;
            nhotfolder.DeliveryWaitOnBlock = noritsuHotFolderSettings.DeliveryWaitBlock;
            nhotfolder.ReferToId = noritsuHotFolderSettings.ReferToOutputId;
            nhotfolder.ReferToMedia = noritsuHotFolderSettings.ReferToMedia;
            nhotfolder.FilterOnMedia = noritsuHotFolderSettings.FilterOnMedia;
            nhotfolder.SupportJobTicket = noritsuHotFolderSettings.SupportJobTicket;
            nhotfolder.SpecificJobTicket = noritsuHotFolderSettings.SpecificJobTicket;
            // The job ticket text is replaced only when a specific job ticket is chosen. Otherwise
            // the previously stored text is kept.
            if (noritsuHotFolderSettings.SpecificJobTicket)
                nhotfolder.JobTicket = noritsuHotFolderSettings.JobTicket;
            nhotfolder.AuditTrail = noritsuHotFolderSettings.AuditTrail;
            nhotfolder.WaitTime = noritsuHotFolderSettings.WaitTime;
            await db.SaveChangesAsync();
            return nhotfolder.InputId;
        }



        public async Task<bool> SaveNoritsuHotFolderSettings(Guid inputId, NoritsuHotFolderSettings? noritsuHotFolderSettings)
        {
            try
            {
                // A null settings object returns false before any database access.
                if (noritsuHotFolderSettings is null)
                    return false;

                await using var db = new ImageFlowContext();
                var nhotfolder = await (from p in db.NHotFolders
                                        where p.InputId == inputId
                                        select p)
                                       .FirstOrDefaultAsync();
                // A missing row is inserted and saved first, then filled in and saved again, so a
                // failure after the first save leaves an empty row behind.
                if (nhotfolder is null)
                {
                    nhotfolder = new NHotFolder { InputId = inputId };
                    db.NHotFolders.Add(nhotfolder);
                    db.SaveChanges();
                }

                nhotfolder.Device1Active = noritsuHotFolderSettings.Device1Active;
                nhotfolder.Device1Alternative = noritsuHotFolderSettings.Device1Alternative;
                nhotfolder.Device1Hfs = noritsuHotFolderSettings.Device1Hfs;
                nhotfolder.Device1Printer = noritsuHotFolderSettings.Device1Printer;
                nhotfolder.Device1WaitOnBlock = noritsuHotFolderSettings.Device1WaitBlock;
                nhotfolder.Device2Active = noritsuHotFolderSettings.Device2Active;
                nhotfolder.Device2Alternative = noritsuHotFolderSettings.Device2Alternative;
                nhotfolder.Device2Hfs = noritsuHotFolderSettings.Device2Hfs;
                nhotfolder.Device2Printer = noritsuHotFolderSettings.Device2Printer;
                nhotfolder.Device2WaitOnBlock = noritsuHotFolderSettings.Device2WaitBlock;
                nhotfolder.Device3Active = noritsuHotFolderSettings.Device3Active;
                nhotfolder.Device3Alternative = noritsuHotFolderSettings.Device3Alternative;
                nhotfolder.Device3Hfs = noritsuHotFolderSettings.Device3Hfs;
                nhotfolder.Device3Printer = noritsuHotFolderSettings.Device3Printer;
                nhotfolder.Device3WaitOnBlock = noritsuHotFolderSettings.Device3WaitBlock;
                nhotfolder.Device4Active = noritsuHotFolderSettings.Device4Active;
                nhotfolder.Device4Alternative = noritsuHotFolderSettings.Device4Alternative;
                nhotfolder.Device4Hfs = noritsuHotFolderSettings.Device4Hfs;
                nhotfolder.Device4Printer = noritsuHotFolderSettings.Device4Printer;
                nhotfolder.Device4WaitOnBlock = noritsuHotFolderSettings.Device4WaitBlock;
                nhotfolder.DeliveryWaitOnBlock = noritsuHotFolderSettings.DeliveryWaitBlock;
                nhotfolder.ReferToId = noritsuHotFolderSettings.ReferToOutputId;
                nhotfolder.ReferToMedia = noritsuHotFolderSettings.ReferToMedia;
                nhotfolder.FilterOnMedia = noritsuHotFolderSettings.FilterOnMedia;
                nhotfolder.SupportJobTicket = noritsuHotFolderSettings.SupportJobTicket;
                nhotfolder.SpecificJobTicket = noritsuHotFolderSettings.SpecificJobTicket;
                // As in AddNoritsuHotFolderSettings, the stored job ticket is only overwritten
                // when SpecificJobTicket is true.
                if (noritsuHotFolderSettings.SpecificJobTicket)
                    nhotfolder.JobTicket = noritsuHotFolderSettings.JobTicket;
                nhotfolder.AuditTrail = noritsuHotFolderSettings.AuditTrail;
                nhotfolder.WaitTime = noritsuHotFolderSettings.WaitTime;
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }






        /// <summary>
        /// Saves archive mode and options of the input of a hot folder
        /// </summary>
        /// <param name="inputId"></param>
        /// <param name="deleteImages"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool SaveNoritsuHotFolderSettings(Guid inputId, byte deleteImages, InputOption options)
        {
            using (var db = new ImageFlowContext())
            {
                // Writes to the Input that owns the lab-device hot folder. Returns false when the
                // input has no such hot folder, even if the input itself exists.
                var nhf = (from i in db.NHotFolders.Include(p => p.Input)
                           where i.InputId == inputId
                           select i).FirstOrDefault();

                if (nhf is null)
                    return false;
                // deleteImages is stored as the raw archive byte, with no mapping applied.
                nhf.Input.ArchiveMode = deleteImages;
                nhf.Input.Options = (int)options;
                try
                {
                    db.SaveChanges();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }

            }
        }

        public bool SaveImageFlowXmlSettings(Guid id, bool delete, XmlOption options)
        {
            using (var db = new ImageFlowContext())
            {
                // Creates the input with this id when it does not exist yet.
                var input = db.Inputs.Where(p => p.Id == id).FirstOrDefault();
                if (input is null)
                {
                    input = new Input { Id = id };
                    db.Inputs.Add(input);
                }
                // true stores archive mode 1 and false stores 0, which is what
                // GetImageFlowXmlSettings reads back.
                input.ArchiveMode = delete ? (byte)1 : (byte)0;
                input.Options = (int)options;
                try
                {
                    db.SaveChanges();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public async Task<bool> SaveImageFlowXmlSettingsAsync(Guid id, XMlSettings xMlSettings)
        {
            await using var db = new ImageFlowContext();

            var input = await db.Inputs.Where(p => p.Id == id).FirstOrDefaultAsync();
            if (input is null)
            {
                input = new Input { Id = id };
                db.Inputs.Add(input);
            }
            input.Name = xMlSettings.XmlName;
            input.Folder = xMlSettings.XmlFolder;
            // This method stores 2 for delete. GetImageFlowXmlSettings reads only 1 as delete, so
            // a value saved here reads back as false there.
            input.ArchiveMode = (byte)(xMlSettings.DeleteMode ? 2 : 0);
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



        /// <summary>
        /// Gets the xml settings of an input
        /// </summary>
        /// <param name="id"></param>
        public bool GetImageFlowXmlSettings(Guid id, out bool delete, out XmlOption options)
        {
            // Returns false and the defaults (no delete, NoSettings) when the input does not
            // exist.
            using (var db = new ImageFlowContext())
            {
                Input? input = (from p in db.Inputs where p.Id == id select p).FirstOrDefault();

                if (input is not null)
                {
                    int ArchiveMode = input.ArchiveMode ?? 0;
                    // Only archive mode 1 yields true. Null, 0, 2 and every other value yield
                    // false.
                    delete = ArchiveMode == 1;

                    // The stored int is cast to XmlOption without any range check, and a null
                    // value reads as NoSettings.
                    options = input.Options.HasValue ? (XmlOption)input.Options : XmlOption.NoSettings;
                    return true;
                }
                else
                {
                    delete = false;
                    options = XmlOption.NoSettings;
                    return false;
                }
            }
        }
    }
}

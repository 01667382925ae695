/*
 * Reads and writes printer, input and settings rows through a fresh ImageFlowContext in each
 * method, so no tracked state is shared between calls. Windows printer page rows are converted to
 * and from WinPrinterPageViewData, with page lookups scoped to the owning printer by OutputId.
 * Further methods read and write DPOF options, key/value settings, hot folder wait times and the
 * archive mode and options of inputs. Most write methods report a failed or missing lookup as
 * false or null rather than throwing.
 */
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using IfCommonData.WinPrinter;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IImageflowData
    {


        /// <summary>
        /// Maps a stored page row to its view model. Duplex and Borderless are stored as nullable
        /// ints and cast to the System.Printing enums, so a null column stays null rather than
        /// becoming a default enum value; AddEditWinPrinterPageAsync casts them back the other way.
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
                Duplex = (System.Printing.Duplexing?)pageSetting.Duplex,
                Borderless = (System.Printing.PageBorderless?)pageSetting.Borderless,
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
            await using var db = new ImageFlowContext();
            // The printer header is projected first and filtered on OutputId, which is the
            // printer's key; pages are then loaded in a second query, because the projection
            // carries no page data.
            var winprinter = await db.WinPrinters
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
            // No printer for this output: null is returned and no page query runs.
            if (winprinter is null)
                return null;
            // Page rows hold the printer's OutputId in WinPrinterId, which is why outputId filters
            // them directly.
            var pagesettings = await db.WinPrinterPages.Where(p => p.WinPrinterId == outputId).Select(p => GetWinPrinterPageSetting(p)).ToListAsync();
            foreach (var page in pagesettings)
            {
                winprinter.Pages.Add(page);
            }
            return winprinter;
        }



        /// <summary>
        /// Returns the smallest positive page number not yet used by any page of any printer.
        /// Example: stored numbers 1, 2 and 4 give 3; an empty table gives 1.
        /// </summary>
        public async Task<int> GetNextPageNumber()
        {
            await using ImageFlowContext db = new ImageFlowContext();

            var numbers = await db.WinPrinterPages
                .OrderBy(p => p.PageNumber)
                .Select(p => p.PageNumber).ToListAsync();
            int nextNumber = 0;
            // The do-while starts testing at 1, so 0 is never returned even when it is unused.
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

                // Without a printer row for the output there is nothing to attach the page to, so
                // the call reports false.
                var winprinter = await db.WinPrinters.FirstOrDefaultAsync(p => p.OutputId == outputId);
                if (winprinter == null)
                    return false;

                // An existing page is found by Name within this output's printer.
                var winprinterpage = await db.WinPrinterPages.FirstOrDefaultAsync(p => p.Name == pageViewData.Name && p.WinPrinterId == outputId);
                // A page is matched by name, so a view model whose Name differs from the stored
                // one creates a new page instead of renaming the old one.
                if (winprinterpage == null)
                {
                    winprinterpage = new WinPrinterPage { Id = pageViewData.Id, Name = pageViewData.Name };
                    // Adding through the printer's collection lets EF set WinPrinterId on the new
                    // row.
                    winprinter.WinPrinterPages.Add(winprinterpage);
                }
                winprinterpage.DevModeBytes = pageViewData.DevModeBytes;
                winprinterpage.Width96 = pageViewData.Width96;
                winprinterpage.Height96 = pageViewData.Height96;
                winprinterpage.RealWidth96 = pageViewData.RealWidth96;
                winprinterpage.RealHeight96 = pageViewData.RealHeight96;
                // Enum values are stored as their numeric value; null stays null.
                winprinterpage.Borderless = (int?)pageViewData.Borderless;
                winprinterpage.Duplex = (int?)pageViewData.Duplex;
                winprinterpage.Dpi = pageViewData.Dpi;
                winprinterpage.PageNumber = pageViewData.PageNumber;
                winprinterpage.ImageHeightIn = pageViewData.ImageHeightIn;
                winprinterpage.ImageWidthIn = pageViewData.ImageWidthIn;
                winprinterpage.Schema = pageViewData.Schema;
                // Inserts and updates go through this single save; an exception from it is not
                // caught and reaches the caller.
                await db.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// Deletes a page by its own Id, regardless of printer; false means either no such page or
        /// a failed save.
        /// </summary>
        public async Task<bool> DeleteWinPrinterPageAsync(Guid pageId)
        {
            await using (var db = new ImageFlowContext())
            {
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

        /// <summary>
        /// Deletes the page with the view model's Name under the given output's printer. Only Name
        /// is read from pageViewData.
        /// </summary>
        public async Task<bool> DeleteWinPrinterPageAsync(Guid id, WinPrinterPageViewData pageViewData)
        {
            await using (var db = new ImageFlowContext())
            {
                // SingleOrDefaultAsync throws if more than one printer row has this OutputId; that
                // lookup is outside the try, so such an exception reaches the caller.
                var winprinter = await db.WinPrinters.SingleOrDefaultAsync(p => p.OutputId == id);
                if (winprinter is null)
                    return false;
                // The page is found by Name within this output's printer.
                var winprinterpage = await db.WinPrinterPages.FirstOrDefaultAsync(p => p.Name == pageViewData.Name && p.WinPrinterId == id);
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

        /// <summary>
        /// Passing null for either size clears that stored dimension. Returns false when no page
        /// has this Id or the save fails.
        /// </summary>
        public async Task<bool> SaveImageSizeAsync(Guid id, double? widthIn, double? heightIn)
        {
            await using (var db = new ImageFlowContext())
            {
                var winprinterpage = await db.WinPrinterPages.FirstOrDefaultAsync(p => p.Id == id);
                if (winprinterpage is null)
                    return false;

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






        /// <summary>
        /// Builds DPOF settings from the output row, with PcName supplying PrinterName. Returns
        /// null when no output has this id.
        /// </summary>
        public async Task<DpofSettings?> GetDpofSettingsAsync(Guid id)
        {
            await using var db = new ImageFlowContext();
            // GetDpofIdEnum is a local method, so EF evaluates it on the client as part of the
            // final projection.
            return await db.Outputs.Where(p => p.Id == id).Select(p => new DpofSettings { OutputId = p.Id, Name = p.Name, Folder = p.Folder, DpofId = GetDpofIdEnum(p.Options), PrinterName = p.PcName })
            .FirstOrDefaultAsync();
        }


        /// <summary>
        /// True only when the output's Options equal Extended. A missing output yields null
        /// options, which maps to Normal, and any exception also gives false.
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
        /// Anything other than exactly Extended, including null, counts as Normal. Example: options
        /// 5 gives Normal unless Extended's value is 5.
        /// </summary>
        private static DpofIdEnum GetDpofIdEnum(int? options)
        {
            return options.HasValue && options.Value == (int)DpofIdEnum.Extended ? DpofIdEnum.Extended : DpofIdEnum.Normal;
        }



        /// <summary>
        /// Inserts or updates each key/value pair, matching rows on Setting1, then commits all of
        /// them in one SaveChanges. If that save fails, false is returned and none of the changes
        /// are written.
        /// </summary>
        public async Task<bool> SaveSettingsAsync(Dictionary<string, string> settings)
        {
            await using var db = new ImageFlowContext();
            foreach (var setting in settings)
            {
                // This query reads the database, not pending additions; dictionary keys are
                // unique, so a key added earlier in this loop is never looked up again.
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
            // The dictionary is created before the try, so the caller always receives a non-null
            // instance, possibly partly filled on failure.
            settings = new();
            try
            {
                using var db = new ImageFlowContext();
                foreach (var sett in db.Settings)
                {
                    // Dictionary.Add throws on a repeated or null Setting1; that exception is
                    // caught below and turns the result into false.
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
        /// Creates a hot folder row for the given input and returns the saved entity, or null when
        /// the save fails.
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
        /// Converts DeleteMode to its stored byte: Delete 1, OneYear 2, TwoYears 3, Forever 4; None
        /// and any other value give 0.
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
        /// Inverse of GetArchiveMode; null and bytes above 4 fall back to None. Example: 3 gives
        /// TwoYears, which GetArchiveMode turns back into 3.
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








        /// <summary>
        /// Returns the wait time of the first hot folder whose input has this name. Both a missing
        /// folder and a null WaitTime give 10.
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
        /// Same lookup as GetHotFolderWaitTime but over HotFolderSizes; 10 is again the fallback.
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




        /// <summary>
        /// A missing input or a null ArchiveMode becomes 0 before mapping; a stored value matching
        /// none of the ModesNoritsu constants maps to Delete.
        /// </summary>
        public DeleteMode GetInputDelete(Guid id)
        {
            byte result;
            using (var db = new ImageFlowContext())
            {
                Input? input = (from p in db.Inputs where p.Id == id select p).FirstOrDefault();

                result = input?.ArchiveMode ?? 0;
            }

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

        /// <summary>
        /// Stores the enum's numeric value cast to byte. If no input matches, nothing is modified,
        /// the save still runs and true is returned.
        /// </summary>
        public bool SetInputDelete(Guid id, DeleteMode delete)
        {
            using (var db = new ImageFlowContext())
            {
                Input? input = (from p in db.Inputs where p.Id == id select p).FirstOrDefault();
                if (input is not null)
                {
                    input.ArchiveMode = (byte)delete;
                }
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
                // The Input navigation is included because the settings are written to the input
                // row, not to the hot folder row.
                var nhf = (from i in db.NHotFolders.Include(p => p.Input)
                           where i.InputId == inputId
                           select i).FirstOrDefault();

                // Only inputs that have a Noritsu hot folder can be updated here; any other id
                // returns false.
                if (nhf is null)
                    return false;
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

        /// <summary>
        /// Creates the input with this id if it does not exist yet, then stores delete as 1 or 0
        /// and the XML options as their int value.
        /// </summary>
        public bool SaveImageFlowXmlSettings(Guid id, bool delete, XmlOption options)
        {
            using (var db = new ImageFlowContext())
            {
                var input = db.Inputs.Where(p => p.Id == id).FirstOrDefault();
                if (input is null)
                {
                    input = new Input { Id = id };
                    db.Inputs.Add(input);
                }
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

        /// <summary>
        /// Creates or updates the input's name, folder and delete flag; Options is left unchanged
        /// here.
        /// </summary>
        public async Task<bool> SaveImageFlowXmlSettingsAsync(Guid id, XmlSettings xMlSettings)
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
            // Stores 1 for delete, the value GetImageFlowXmlSettings and GetInputDelete read as
            // delete.
            input.ArchiveMode = (byte)(xMlSettings.DeleteMode ? 1 : 0);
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
            // Reads back what the XML save methods store: ArchiveMode 1 means delete, and null
            // Options become NoSettings.
            using (var db = new ImageFlowContext())
            {
                Input? input = (from p in db.Inputs where p.Id == id select p).FirstOrDefault();

                // A missing input returns false, with delete false and NoSettings.
                if (input is not null)
                {
                    int archiveMode = input.ArchiveMode ?? 0;
                    delete = archiveMode == 1;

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

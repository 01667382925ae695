/*
 * Saves three kinds of hot-folder configuration for an input, each in one database transaction
 * while holding the shared static semaphore lockerSlim. Each method passes the common input fields
 * and a one-letter kind code to GetInput. It then finds the kind-specific row whose related input
 * has the caller's id, creating one if none exists, and points that row at the input GetInput
 * returned. Saving and commit happen together; an exception inside the transaction rolls back and
 * yields null instead of an id.
 */
using Microsoft.EntityFrameworkCore;
using IfCommonData;
using System;
using System.Linq;
using System.Threading.Tasks;

using IfCommonData.InputOutputSettings;
using Microsoft.EntityFrameworkCore.Storage;

namespace ImageFlowData66.Data
{
    public partial class DataV66 : IImageflowData
    {
        /// <summary>
        /// Returns the Id of the input from GetInput on success, or null when any step inside the
        /// transaction throws.
        /// </summary>
        public async Task<Guid?> SaveHotFolderSettings(Guid id, HotFolderSettings hotFolderSettings)
        {
            try
            {
                // Waiting on the static semaphore makes this save run one at a time with the
                // others in this file. The finally block releases it whether the method returns or
                // throws.
                await DataV66.lockerSlim.WaitAsync();

                using (var context = new ImageFlowContext())
                { 
                    using (var transaction = await context.Database.BeginTransactionAsync())
                    {
                        try
                        {
                            // "Z" is the kind code passed for this settings type; the other
                            // methods pass "Y" and "H". The returned input's Id, not the caller's
                            // id, is what gets stored and returned below.
                            var inputNew = await DataV66.GetInput(context, id, "Z", hotFolderSettings.Name, hotFolderSettings.Folder, hotFolderSettings.OPTIONS, (byte?)hotFolderSettings.ArchiveMode, hotFolderSettings.ArchiveFolder);
                            // The lookup matches on the caller's id through the Input navigation,
                            // so an existing row is found by the id the caller had before this
                            // save.
                            var hotFolder = await context.HotFolders.FirstOrDefaultAsync(p => p.Input.Id == id);
                            if (hotFolder == null)
                            {
                                hotFolder = new Data.HotFolder(); 
                                context.HotFolders.Add(hotFolder);
                                // This value is replaced on the next step; every path, new or
                                // existing, ends with InputId set to inputNew.Id.
                                hotFolder.InputId = id;
                            }
 
                            hotFolder.InputId = inputNew.Id;
                            // Sort settings are stored as bytes, so each value is cast to byte
                            // before assignment.
                            hotFolder.SortMode = (byte)hotFolderSettings.SortMode;
                            hotFolder.SortOrder = (byte)hotFolderSettings.SortOrder;
                            hotFolder.WaitTime = hotFolderSettings.WaitTime;

                            // Saving before commit writes both the input changes made through this
                            // context and the hot-folder row in the same transaction.
                            await context.SaveChangesAsync();

                            await transaction.CommitAsync();
                            return inputNew.Id;
                        }
                        catch (Exception)
                        {
                            // Any exception after the transaction begins is swallowed here: work
                            // is rolled back and the caller only sees null.
                            await transaction.RollbackAsync();
                            return null;
                        }
                    }
                 }
            }
            finally
            {
                DataV66.lockerSlim.Release();
            }
        }

        /// <summary>
        /// Same flow as SaveHotFolderSettings, but with kind code "Y", the HotFolderSizes table and
        /// an extra Mode field.
        /// </summary>
        public async Task<Guid?> SaveHotFolderSizeSettings(Guid id, HotFolderSettings hotFolderSettings)
        {
            try
            {
                await DataV66.lockerSlim.WaitAsync();

                using (var context = new ImageFlowContext())
                {
                    using (var transaction = await context.Database.BeginTransactionAsync())
                    {
                        try
                        {
                            var inputNew = await DataV66.GetInput(context, id, "Y", hotFolderSettings.Name, hotFolderSettings.Folder, hotFolderSettings.OPTIONS, (byte?)hotFolderSettings.ArchiveMode, hotFolderSettings.ArchiveFolder);

                            // A row that is missing is created and tracked by the context; it is
                            // written to the database only when SaveChangesAsync runs.
                            var hotFolderSize = await context.HotFolderSizes.FirstOrDefaultAsync(p => p.Input.Id == id);
                            if(hotFolderSize == null)
                            {
                                hotFolderSize = new Data.HotFolderSize();
                                context.HotFolderSizes.Add(hotFolderSize);
                                hotFolderSize.InputId = id;
                            }
                            hotFolderSize.InputId = inputNew.Id;
                            hotFolderSize.SortMode = (byte)hotFolderSettings.SortMode;
                            hotFolderSize.SortOrder = (byte)hotFolderSettings.SortOrder;
                            hotFolderSize.WaitTime = hotFolderSettings.WaitTime;
                            // Mode is copied without a cast; it is the only field written here
                            // that the plain hot-folder save does not write.
                            hotFolderSize.Mode = hotFolderSettings.Mode;
 
                             await context.SaveChangesAsync();

                            await transaction.CommitAsync();
                            return inputNew.Id;
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            return null;
                        }
                    }
                }
            }
            finally
            {
                DataV66.lockerSlim.Release();
            }
        }

        /// <summary>
        /// Same flow with kind code "H" and NHotFolders. Only the input link is set on this row,
        /// because the settings it takes are all passed to GetInput.
        /// </summary>
        public async Task<Guid?> SaveNoritsuHotFolderSettings(Guid id, NoritsuHotFolderSettings noritsuHotFolderSettings)
        {
            try
            {
                await DataV66.lockerSlim.WaitAsync();

                using (var context = new ImageFlowContext())
                {
                    using (var transaction = await context.Database.BeginTransactionAsync())
                    {
                        try
                        {
                            // OPTIONS is cast to int? here, where the other two methods pass it as
                            // is.
                            var inputNew = await DataV66.GetInput(context, id, "H", noritsuHotFolderSettings.Name, noritsuHotFolderSettings.Folder, (int?)noritsuHotFolderSettings.OPTIONS, (byte?)noritsuHotFolderSettings.ArchiveMode, noritsuHotFolderSettings.ArchiveFolder);

                            var noritsuHotFolder = await context.NHotFolders.FirstOrDefaultAsync(p => p.Input.Id == id);
                            if (noritsuHotFolder == null)
                            {
                                noritsuHotFolder = new Data.NHotFolder();
                                context.NHotFolders.Add(noritsuHotFolder);
                                noritsuHotFolder.InputId = id;
                            }

                            // On an existing row this can move the link to a different input, if
                            // GetInput returned one whose Id differs from the caller's id.
                            noritsuHotFolder.InputId = inputNew.Id;
  
                            await context.SaveChangesAsync();

                            await transaction.CommitAsync();
                            return inputNew.Id;
                        }
                        catch (Exception)
                        {
                            await transaction.RollbackAsync();
                            return null;
                        }
                    }
                }
            }
            finally
            {
                DataV66.lockerSlim.Release();
            }
        }
    }
}

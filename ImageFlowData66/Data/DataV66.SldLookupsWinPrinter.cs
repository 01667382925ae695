/*
 * Reads and writes minilab inputs and outputs, SLD and SLD3000 targets, Windows-printer outputs
 * and the input-to-output channel lookup table, opening a new ImageFlowContext for each call. The
 * print count update, the SLD, SLD3000 and WinPrinter adds, and the lookup replace all wait on the
 * shared lockerSlim and release it in finally, so they run one at a time. The deletes, the
 * WinPrinter update and the reads take no lock. Channel lookups are cached in CachedLookups. The
 * public GetLookupsAsync fills that cache under lookupSemaphoreSlim whenever it is empty, and
 * UpdateLookupsAsync empties it after committing. The SLD, SLD3000 and WinPrinter adds each create
 * or update their output through the shared GetOutput helper inside a transaction, which is rolled
 * back and the error rethrown wrapped if any step fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using IfCommonData;
using IfCommonData.Matching;
using IfCommonData.Minilabs;
using IfCommonData.Sld;
using IfCommonData.WinPrinter;
using Microsoft.EntityFrameworkCore;

namespace ImageFlowData66.Data;

public partial class DataV66 : IImageflowData
{
    /// <summary>
    /// Adds count to the PrintCount of the first output named minilabname and returns the new
    /// total. A stored null counts as zero: 5 plus 3 gives 8, while null plus 3 gives 3. An unknown
    /// name saves nothing and returns 0. Holding lockerSlim keeps the read, add and save sequence
    /// from interleaving with other lockerSlim holders.
    /// </summary>
    public async Task<int> UpdatePrintCountAsync(string minilabname, int count)
    {
        await lockerSlim!.WaitAsync();
        try
        {
            await using (var db = new ImageFlowContext(null))
            {
                var output = await db.Outputs.Where(p => p.Name == minilabname).FirstOrDefaultAsync();
                if (output != null)
                {
                    if(output.PrintCount == null)
                    {
                        output.PrintCount = count;
                    }
                    else
                    {
                        output.PrintCount += count;
                    }


                    await db.SaveChangesAsync();
                    // Both branches above leave PrintCount set, so a matched output returns here;
                    // the final return 0 is reached only when no output had that name.
                    if (output.PrintCount != null) return output.PrintCount.Value;
                }
            }
        }
        catch (Exception e)
        {
            // Any failure, including the lookup, is wrapped with the original as its inner
            // exception, and finally still releases the lock.
            throw new Exception("Update print count failed", e);
        }
        finally
        {
            lockerSlim!.Release();
        }

        return 0;
    }

    /// <summary>
    /// Names of all outputs; an empty table gives an empty array.
    /// </summary>
    public async Task<IList<string>> OutputNamesAsync()
    {
        using (var db = new ImageFlowContext(null))
        {
            return await db.Outputs.Select(p => p.Name).ToArrayAsync();
        }
    }
    /// <summary>
    /// Names of the inputs whose linked MinilabModel has a Type equal to minilabModel.
    /// </summary>
    public async Task<IList<string>> InputNamesAlternateAsync(string minilabModel)
    {
        await using (var db = new ImageFlowContext(null))
        {
            return await db.Inputs.Where(p => p.MinilabModel.Type == minilabModel).Select(p => p.Name).ToArrayAsync();
        }
    }
   /// <summary>
   /// Same filter as the input version, applied to outputs.
   /// </summary>
   public async Task<IList<string>> OutputNamesAlternateAsync(string minilabModel)
    {
        await using (var db = new ImageFlowContext(null))
        {
            return await db.Outputs.Where(p => p.MinilabModel.Type == minilabModel).Select(p => p.Name).ToArrayAsync();
        }
    }
    public async Task<IList<string>> InputNamesAsync()
    {
        using (var db = new ImageFlowContext(null))
        {
            return await db.Inputs.Select(p => p.Name).ToArrayAsync();
        }
    }
 

    /// <summary>
    /// Returns false both when no input has the name and when the lookup or save throws.
    /// SingleOrDefaultAsync throws when two inputs share the name, so callers cannot tell these
    /// cases apart.
    /// </summary>
    public async Task<bool> DeleteInputAsync(string name)
    {
        try
        {
            using (var db = new ImageFlowContext(null))
            {
                var input = await db.Inputs.Where(p => p.Name == name).SingleOrDefaultAsync();

                if (input == null) return false;

                db.Inputs.Remove(input);

                db.SaveChanges();
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same contract as DeleteInputAsync, for outputs, with an awaited save.
    /// </summary>
    public async Task<bool> DeleteOutputAsync(string name)
    {
        try
        {
            using (var db = new ImageFlowContext(null))
            {
                var output = await db.Outputs.Where(p => p.Name == name).SingleOrDefaultAsync();

                if (output == null) return false;

                db.Outputs.Remove(output);

                await db.SaveChangesAsync();
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the folder itself when any input already uses it, and null when none does.
    /// </summary>
    public async Task<string?> FindFolderInUse(string folder)
    {
        await using (var db = new ImageFlowContext(null))
        {
            var input = await db.Inputs.Where(p => p.Folder.Equals(folder)).FirstOrDefaultAsync();
            return input?.Folder;
        }
    }

    public async Task<MinilabOutput> AddSldControllerAsync(SldData sldSettings, string name)
    {
        // Adds the output under sldSettings.OutputId, the same path as AddSldMinilabAsync.
        return (await AddSldMinilabAsync(sldSettings, name))!;
    }

    /// <summary>
    /// Casts options to OutputOption flags, treating null as 0. It then forces the Group and
    /// ReversePrint bits to match the two booleans and leaves every other bit as passed. Example:
    /// options null, group true, reversePrint false gives only Group.
    /// </summary>
    private static OutputOption SetSurelabOptions(int? options, bool group, bool reversePrint)
    {
        options ??= 0;
        var optionValue = (OutputOption)options.Value;

        if (group)
        {
            FlagsExtensions.Set(ref optionValue, OutputOption.Group);
        }
        else
        {
            FlagsExtensions.UnSet(ref optionValue, OutputOption.Group);
        }

        if (reversePrint)
        {
            FlagsExtensions.Set(ref optionValue, OutputOption.ReversePrint);
        }
        else
        {
            FlagsExtensions.UnSet(ref optionValue, OutputOption.ReversePrint);
        }
        
        return optionValue;   
    }

    /// <summary>
    /// Creates or updates the SLD output for id through GetOutput with the settings' name and IP
    /// address and an empty printer list, then returns the Id of the output GetOutput produced.
    /// </summary>
    public async Task<Guid> AddSldSettingsAsync(Guid id, SldData sldSettings)
    {
        await lockerSlim!.WaitAsync();
        try
        {
            await using (var db = new ImageFlowContext(null))
            {
                await using (var dbTransaction = await db.Database.BeginTransactionAsync())
                {
                    try
                    {
                        // The model type is passed as its seeded code, "7" here and "8" below.
                        var output = await GetOutput(db, id, "7", sldSettings.Name,
                            sldSettings.IpAddress, "", null, new List<Printer>());

                        // Saving before the commit writes GetOutput's changes inside the
                        // transaction, so the rollback below can undo them.
                        await db.SaveChangesAsync();
                        await dbTransaction.CommitAsync();
                        return output.Id;
                    }
                    catch(Exception e)
                    {
                        // The rollback comes before the wrapped rethrow; the outer finally still
                        // releases lockerSlim.
                        await dbTransaction.RollbackAsync();
                        throw new Exception("Error encountered while saving SLD data", e);
                    }
                }
            }
        }
        finally
        {
            lockerSlim!.Release();
        }
    }

    /// <summary>
    /// Same sequence as AddSldSettingsAsync for an SLD3000 target; only the type code passed to
    /// GetOutput differs.
    /// </summary>
    public async Task<Guid> AddSld3000SettingsAsync(Guid id, Sld3000Data sldSettings)
    {
        await lockerSlim!.WaitAsync();
        try
        {
            await using (var db = new ImageFlowContext(null))
            {
                await using (var dbTransaction = await db.Database.BeginTransactionAsync())
                {
                    try
                    {
                        var output = await GetOutput(db, id, "8", sldSettings.Name,
                            sldSettings.IpAddress, "", null, new List<Printer>());

                        await db.SaveChangesAsync();
                        await dbTransaction.CommitAsync();
                        return output.Id;
                    }
                    catch (Exception e)
                    {
                        await dbTransaction.RollbackAsync();
                        throw new Exception("Error encountered while saving SLD data", e);
                    }
                }
            }
        }
        finally
        {
            lockerSlim!.Release();
        }
    }

    /// <summary>
    /// Loads the output with its printers and throws NullReferenceException for an unknown id. Id
    /// and OutputId both end up as id, and IpAddress is read back from PcName, with empty when
    /// null. Each printer becomes an SldPrinterSetting that keeps its id, model and name.
    /// </summary>
    public async Task<SldData> GetSldSettings(Guid id)
    {
        await using (var db = new ImageFlowContext(null))
        {
            var output = await db.Outputs.Include(p => p.Printers).Where(p => p.Id == id).SingleOrDefaultAsync();
            if (output == null)
                throw new NullReferenceException("Cannot get SLD settings");

            SldData sldData = new SldData
            {
                Id = id,
                OutputId = output.Id,
                Name = output.Name,
                IpAddress = output.PcName ?? string.Empty
            };
            foreach (var printer in output.Printers)
            {
                sldData.SldPrinterSettings.Add(new SldPrinterSetting
                { Id = printer.Id, PrinterModel = printer.PrinterModel, PrinterName = printer.PrinterName });
            }

            return sldData;
        }
    }

    /// <summary>
    /// Like GetSldSettings, but it uses one printer and adds that printer's SLD3000 pages.
    /// </summary>
    public async Task<Sld3000Data> GetSld3000Settings(Guid id)
    {
        await using (var db = new ImageFlowContext(null))
        {
            var output = await db.Outputs.Include(p => p.Printers).Where(p => p.Id == id).SingleOrDefaultAsync();
            if (output == null)
                throw new NullReferenceException("Cannot get SLD3000 settings");

            Sld3000Data sldData = new Sld3000Data
            {
                Id = id,
                OutputId = output.Id,
                Name = output.Name,
                IpAddress = output.PcName ?? string.Empty
            };
            // Only the first printer loaded is used; any other printers of the output are ignored
            // here.
            var printer = output.Printers.FirstOrDefault();
            // A target without a printer yet gets a new id for the one its screen saves.
            sldData.PrinterId = printer?.Id ?? Guid.NewGuid();
            // Without a printer the result keeps the new PrinterId but has no printer name and an
            // empty page list.
            if(printer == null) return sldData;
            sldData.PrinterName = printer.PrinterName;

            // This enumerates the query synchronously inside an async method.
            foreach (var page in db.Sld3000Pages.Where(p => p.PrinterId == printer.Id))
            {
                // The stored LengthIn becomes HeightIn in the returned page.
                sldData.Sld3000PageList.Add(new IfCommonData.Sld.Sld3000Page
                {
                    Id = page.Id, Name = page.Name, WidthIn = page.WidthIn, HeightIn = page.LengthIn, PageNumber = page.PageNumber
                });
            }

            return sldData;
        }
    }

    /// <summary>
    /// Printer names for the output; an output with no printers gives an empty list.
    /// </summary>
    public async Task<IList<string>> GetSldPrinters(Guid outputId)
    {
        await using (var db = new ImageFlowContext(null))
        {
            return await db.Printers.Where(p => p.OutputId == outputId).Select(p => p.PrinterName).ToListAsync();
        }
    }

    /// <summary>
    /// Returns the fixed ten-entry channel table, narrowed by the output's printers. When there is
    /// exactly one printer, a name containing "Crystal_" keeps keys 1 to 5 and "Fuji_" keeps keys 6
    /// to 10. No printers, several printers, or neither prefix returns all ten. Example: a single
    /// printer "Fuji_A" gives keys 6 to 10. The result is never null.
    /// </summary>
    public async Task<Dictionary<string, string>?> Sld3000PrintChannels(Guid id)
    {
        // Keys are strings, so the sorted order is ordinal: "10" sorts right after "1".
        SortedDictionary<string, string> channels = new()
        {
            { "1", "Crystal_4x6" },
            { "2", "Crystal_5x7" },
            { "3", "Crystal_8x10" },
            { "4", "Crystal_10x15" },
            { "5", "Crystal_10x30" },
            { "6", "Fuji_4x6" },
            { "7", "Fuji_5x7" },
            { "8", "Fuji_8x10" },
            { "9", "Fuji_10x15" },
            { "10", "Fuji_10x30" }
        };

        var printerNames = await GetSldPrinters(id);

        switch (printerNames.Count)
        {
            // Crystal is tested first, so a name containing both prefixes gets the Crystal
            // channels.
            case 1 when printerNames.First()
                .Contains("Crystal_", StringComparison.InvariantCultureIgnoreCase):
                return channels.Where(x => x.Value.StartsWith("Crystal", StringComparison.InvariantCultureIgnoreCase))
                    .ToDictionary(x => x.Key, x => x.Value);
            case 1 when printerNames.First().Contains("Fuji_", StringComparison.InvariantCultureIgnoreCase):
                return channels.Where(x => x.Value.StartsWith("Fuji", StringComparison.InvariantCultureIgnoreCase))
                    .ToDictionary(x => x.Key, x => x.Value);
            default:
                return channels.ToDictionary(x => x.Key, x => x.Value);
        }
    }

    /// <summary>
    /// Replaces every lookup row for the input and output pair with the given list, in one
    /// transaction. It returns the number of entries SaveChangesAsync wrote, so deleted rows are
    /// not counted. Any failure gives null.
    /// </summary>
    public async Task<int?> UpdateLookupsAsync(string inputName, string outputName, IList<MatchChannelLookupBase> matchChannelLookups)
    {
        try
        {
            await lockerSlim!.WaitAsync();
            // The names are resolved to ids before anything is deleted, so an unknown input or
            // output throws here and leaves the table untouched.
            var result = await this.BuildChannelLookupsToInsert(inputName, outputName, matchChannelLookups);
            using (var dbImageFlow = new ImageFlowContext(null))
            {
                int count = 0;

                // ExecuteDeleteAsync runs at once, outside SaveChanges, so the delete and the
                // inserts below share one transaction: if the inserts fail, the old mappings stay
                // and the method returns null.
                await using var transaction = await dbImageFlow.Database.BeginTransactionAsync();
                // Deletes by the related names, so rows of other input and output pairs are kept.
                await dbImageFlow.ChannelLookups.Where(x => x.Input.Name == inputName && x.Output.Name == outputName)
                    .ExecuteDeleteAsync();

                foreach (var item in result)
                {
                    await dbImageFlow.ChannelLookups.AddAsync(item);
                }
                // One save covers all the added rows; an empty list adds nothing and count stays
                // 0.
                count += await dbImageFlow.SaveChangesAsync();
                await transaction.CommitAsync();
                // GetLookupsAsync refills the cache from the database on its next call.
                CachedLookups = new();
                return count;
            }
        }
        catch(Exception)
        {
            // Every failure comes back as null, with the old mappings kept.
            return null;
        }
        finally
        {
            lockerSlim!.Release();
        }
    }

    /// <summary>
    /// One row per match for the input and output with these names; SingleAsync throws when either
    /// name is unknown.
    /// </summary>
    private async Task<IEnumerable<ChannelLookup>> BuildChannelLookupsToInsert(string inputName, string outputName,
        IList<MatchChannelLookupBase> matchChannelLookups)
    {
        await using var db = new ImageFlowContext(null);
        // Both ids are looked up once and shared by every row built.
        var inputId = await db.Inputs.Where(p => p.Name == inputName).Select(p => p.Id).SingleAsync();
        var outputId = await db.Outputs.Where(p => p.Name == outputName).Select(p => p.Id).SingleAsync();
        // Each row keeps the match's own Id, so lookup ids survive a replace. ToList builds the
        // entities once, so enumerating the result again does not create new objects.
        return matchChannelLookups.Select(p => new ChannelLookup
        {
            Id = p.Id, InputId = inputId, OutputId = outputId,
            ChannelIn = p.SourceChannel, WidthIn = p.SourceWidthString, LengthIn = p.SourceLengthString, SurfaceIn = p.SourceSurface,
            ChannelOut = p.DestChannel, WidthOut = p.DestWidthString, LengthOut = p.DestLengthString, SurfaceOut = p.DestSurface,
            PrinterName = p.DestPrinter
        }).ToList();
    }

    /// <summary>
    /// Filters the cached lookups by exact source and destination names. No match gives an empty
    /// list; any failure, including a failed load, gives null. lookupSemaphoreSlim keeps two
    /// callers from loading the cache at the same time.
    /// </summary>
    public async ValueTask<List<MatchChannelLookupBase>?> GetLookupsAsync(string inputName, string outputName)
    {
        await lookupSemaphoreSlim!.WaitAsync();
        try
        {
            // An empty lookup table leaves the cache empty, so every call then goes back to the
            // database.
            if (!CachedLookups!.Any())
            {
                CachedLookups = await this.GetLookupsAsync();
            }

            return CachedLookups!.Where(p => p.MinilabSource == inputName && p.MinilabDest == outputName).ToList();
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            lookupSemaphoreSlim!.Release();
        }
    }

    /// <summary>
    /// Loads every lookup row with its input and output, untracked because the rows are only read.
    /// It maps each row to a MatchChannelLookupBase that carries the input and output names rather
    /// than their ids.
    /// </summary>
    private async Task<List<MatchChannelLookupBase>> GetLookupsAsync()
    {
        List<MatchChannelLookupBase> matchChannelLookups = [];
        await using (var dbImageFlow = new ImageFlowContext(null))
        {
            var result = await dbImageFlow.ChannelLookups.Include(p => p.Input).Include(p => p.Output).AsNoTracking()
                .ToListAsync();
            foreach (var item in result)
            {
                MatchChannelLookupBase matchCl = new MatchChannelLookupBase(item.Id, item.Input.Name, item.ChannelIn,
                    item.WidthIn, item.LengthIn, item.SurfaceIn, item.Output.Name, item.ChannelOut, item.WidthOut,
                    item.LengthOut, item.SurfaceOut, item.PrinterName);
                matchChannelLookups.Add(matchCl);
            }

            return matchChannelLookups;
        }
    }

    /// <summary>
    /// Counts in the database and ignores the cache. Returns 0 both when the pair has no rows and
    /// when the query fails.
    /// </summary>
    public int GetLookupsCount(string inputName, string outputName)
    {
        using (var dbImageFlow = new ImageFlowContext(null))
        {
            try
            {
                return dbImageFlow.ChannelLookups.Where(p => p.Input.Name == inputName && p.Output.Name == outputName)
                    .Count();
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Reads the database directly, bypassing CachedLookups, and fills the names from the arguments
    /// instead of loading Input and Output. Exceptions from the query propagate.
    /// </summary>
    public IList<MatchChannelLookupBase> GetLookupsWithChannelsList(string inputName, string outputName)
    {
        List<MatchChannelLookupBase> result = [];

        using (var dbImageFlow = new ImageFlowContext(null))
        {
            var channelLookups = dbImageFlow.ChannelLookups
                .Where(p => p.Input.Name == inputName && p.Output.Name == outputName).ToList();

            foreach (var channelLookup in channelLookups)
            {
                MatchChannelLookupBase matchChannelLookup = new(channelLookup.Id, inputName, channelLookup.ChannelIn,
                    channelLookup.WidthIn,
                    channelLookup.LengthIn,
                    channelLookup.SurfaceIn, outputName, channelLookup.ChannelOut, channelLookup.WidthOut,
                    channelLookup.LengthOut,
                    channelLookup.SurfaceOut, channelLookup.PrinterName);
                result.Add(matchChannelLookup);
            }

            return result;
        }
    }

    /// <summary>
    /// Creates or updates the output through GetOutput, storing the whole settings object as JSON
    /// with the LookForBestChannelMatched option. It then finds or creates the WinPrinter row,
    /// records its single printer and upserts each page. One save and commit covers all of it.
    /// </summary>
    public async Task<Guid?> AddWinPrinterOutputAsync(Guid id, WinPrinterSetting winPrinterSetting)
    {
        try
        {
            await lockerSlim!.WaitAsync();
            using (var db = new ImageFlowContext(null))
            {
                using (var dbTransaction = await db.Database.BeginTransactionAsync())
                {
                    try
                    {
                        var output = await GetOutput(db, id,
                            "W",
                            winPrinterSetting.MinilabName,
                            string.Empty,
                            JsonSerializer.Serialize(winPrinterSetting),
                            (int)OutputOption.LookForBestChannelMatched,
                            new List<Printer>());

                        // The row is looked up by the id passed in, before GetOutput's output id
                        // is known to match it.
                        var winPrinter = await db.WinPrinters.SingleOrDefaultAsync(p => p.OutputId == id);
                        if (winPrinter == null)
                        {
                            winPrinter = new WinPrinter()
                            {
                                OutputId = id
                            };
                            db.WinPrinters.Add(winPrinter);
                        }
                        // Repointed at output.Id so that the row follows the output GetOutput
                        // returned, whether the row was found or newly added.
                        winPrinter.OutputId = output.Id;
                        winPrinter.PrinterName = winPrinterSetting.PrinterName;
                        winPrinter.OrderPrintType = winPrinterSetting.OrderPrintType;
                        winPrinter.PrintMode = winPrinterSetting.PrintMode;

                        await AddUpdateSinglePrinter(db,
                            winPrinterSetting.MinilabName,
                            winPrinterSetting.PrinterName,
                            output.Id);

                        // Pages are matched by their own Id; stored pages missing from the list
                        // are left as they are.
                        foreach (var page in winPrinterSetting.Pages)
                        {
                            await UpdateWinPrinterPages(db, page);
                        }

                        await db.SaveChangesAsync();
                        await dbTransaction.CommitAsync();
                        return output.Id;
                    }
                    catch (Exception e)
                    {
                        await dbTransaction.RollbackAsync();
                        throw new Exception("Error encountered while saving WinPrinter setting data", e);
                    }
                }
            }
        }
        finally
        {
            lockerSlim!.Release();
        }
    }

    /// <summary>
    /// Updates the output's name and enabled flag and the WinPrinter fields, then the printer and
    /// pages, without the lock or a transaction. It returns false when no WinPrinter has that
    /// OutputId or the save fails. Exceptions from the printer or page steps propagate.
    /// </summary>
    public async Task<bool> UpdateWinPrinterAsync(WinPrinterSetting winPrinterSetting)
    {
        using (var db = new ImageFlowContext(null))
        {
            var winPrinter = await db.WinPrinters.Include(p=>p.Output).FirstOrDefaultAsync(p => p.OutputId == winPrinterSetting.OutputId);
            if (winPrinter == null)
            {
                return false;
            }

            winPrinter.Output.Name = winPrinterSetting.MinilabName;
            winPrinter.Output.IsEnabled = winPrinterSetting.IsEnabled;
            winPrinter.OrderPrintType = winPrinterSetting.OrderPrintType;
            winPrinter.PrintMode = winPrinterSetting.PrintMode;
            winPrinter.PrinterName = winPrinterSetting.PrinterName;

            await AddUpdateSinglePrinter(db,
                winPrinterSetting.MinilabName,
                winPrinterSetting.PrinterName,
                winPrinterSetting.OutputId);

            foreach(var page in winPrinterSetting.Pages)
            {
                await UpdateWinPrinterPages(db, page);
            }
            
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
    /// Upserts one page by Id. It only changes the context; nothing is written until the caller
    /// saves.
    /// </summary>
    async Task UpdateWinPrinterPages(ImageFlowContext db, WinPrinterPageViewData winPrinterPageViewData)
    {
        var page = await db.WinPrinterPages.SingleOrDefaultAsync(p => p.Id == winPrinterPageViewData.Id);
        if (page == null)
        {
            page = new WinPrinterPage();
            page.Id = winPrinterPageViewData.Id;
            await db.WinPrinterPages.AddAsync(page);
        }

        page.Name = winPrinterPageViewData.Name;
        page.Height96 = winPrinterPageViewData.Height96;
        page.Width96 = winPrinterPageViewData.Width96;
        page.DevModeBytes = winPrinterPageViewData.DevModeBytes;
        // Borderless and Duplex are stored as nullable ints.
        page.Borderless = (int?)winPrinterPageViewData.Borderless;
        page.Dpi = winPrinterPageViewData.Dpi;
        page.Duplex = (int?)winPrinterPageViewData.Duplex;
        page.Schema = winPrinterPageViewData.Schema;
        page.RealHeight96 = winPrinterPageViewData.RealHeight96;
        page.RealWidth96 = winPrinterPageViewData.RealWidth96;
        // The page's owner comes from the view data rather than from the printer being saved.
        page.WinPrinterId = winPrinterPageViewData.WinPrinterId;
    }

    /// <summary>
    /// Removes the pages whose WinPrinterId equals id and clears PrinterName, but keeps the
    /// WinPrinter row. It returns false when no WinPrinter has that OutputId or the save fails.
    /// </summary>
    public async Task<bool> DeleteWinPrinterAsync(Guid id)
    {
        using (var db = new ImageFlowContext(null))
        {
            var winPrinter = await db.WinPrinters.FirstOrDefaultAsync(p => p.OutputId == id);
            if (winPrinter == null)
            {
                return false;
            }

            // Also delete the pages
            var pages = db.WinPrinterPages.Where(p => p.WinPrinterId == id);
            // The pages query runs when RemoveRange enumerates it, and the rows are deleted at the
            // save below.
            db.WinPrinterPages.RemoveRange(pages);

            winPrinter.PrinterName = null;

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
}

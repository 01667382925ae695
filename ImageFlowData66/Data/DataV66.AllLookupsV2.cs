/*
 * Reads and rewrites channel lookup data for a partial data class. GetSld3000Printers maps the
 * pages of printers tied to an output id to their names. AddAllLookupsV2 makes the stored lookups
 * for an input and output name pair match a supplied list: it deletes rows whose ids are absent,
 * updates rows that match and adds new ones, all in one context and one SaveChangesAsync call. It
 * runs between a wait on lookupSemaphoreSlim and a release, and clears CachedLookups after a
 * successful save.
 */
using IfCommonData;
using IfCommonData.Matching;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Text.Json;

namespace ImageFlowData66.Data;

public partial class DataV66 : IImageflowData
{
    /// <summary>
    /// Keys are each page's Id as a string, and values are page names; ToDictionaryAsync throws if
    /// two selected pages yield the same key.
    /// </summary>
    public async Task<Dictionary<string, string>> GetSld3000Printers(Guid id)
    {
        await using var ifContext = new ImageFlowContext();
        return await ifContext.Sld3000Pages
                .Where(p => p.Printer.OutputId == id)
                .Select(t => new { t.Id, t.Name })
                .ToDictionaryAsync(t => t.Id.ToString(), t => t.Name);
    }


    /// <summary>
    /// Returns the number of rows written, or null if saving fails; any earlier exception is
    /// printed to the console and rethrown.
    /// </summary>
    public async Task<int?> AddAllLookupsV2(string inputName, string outputName,
        IList<MatchChannelLookupBase> matchChannelLookups)
    {
        await lookupSemaphoreSlim.WaitAsync();
        try
        {
            try
            {
                await using var ifContext = new ImageFlowContext();

                var lookups = await ifContext.ChannelLookups
                    .Where(p => p.Input.Name == inputName && p.Output.Name == outputName)
                    .ToListAsync();


                // Ids are compared through ToString, so each stored row is checked against the
                // whole supplied list.
                foreach (var channelLookup in lookups)
                {
                    var found = false;
                    foreach (var matchChannelLookup in matchChannelLookups)
                    {
                        if (matchChannelLookup.Id.ToString() == channelLookup.Id.ToString())
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // Remove only marks the row as deleted, and the delete runs at
                        // SaveChangesAsync.
                        ifContext.ChannelLookups.Remove(channelLookup);
                    }
                }

                foreach (var matchChannelLookup in matchChannelLookups)
                {
                    ChannelLookup? lookup = null;
                    foreach (var channelLookup in lookups)
                    {
                        if (channelLookup.Id.ToString() == matchChannelLookup.Id.ToString())
                        {
                            lookup = channelLookup;
                            break;
                        }
                    }

                    // A new row gets its input and output ids by a name query; FirstOrDefault
                    // yields the id type's default when no row has that name.
                    if (lookup == null)
                    {
                        lookup = new ChannelLookup();
                        lookup.Id = matchChannelLookup.Id;
                        ifContext.ChannelLookups.Add(lookup);

                        var outputId = ifContext.Outputs.Where(p => p.Name == outputName).Select(p => p.Id)
                            .FirstOrDefault();

                        var inputId = ifContext.Inputs.Where(p => p.Name == inputName).Select(p => p.Id).FirstOrDefault();
                        lookup.InputId = inputId;
                        lookup.OutputId = outputId;
                    }

                    lookup.LengthIn = matchChannelLookup.SourceLengthString;
                    lookup.WidthIn = matchChannelLookup.SourceWidthString;
                    // An empty or null source surface is stored as null.
                    if (string.IsNullOrEmpty(matchChannelLookup.SourceSurface))
                    {
                        lookup.SurfaceIn = null;
                    }
                    else
                    {
                        lookup.SurfaceIn = matchChannelLookup.SourceSurface;
                    }

                    // Longer source channels are cut to 260 characters, so a 300-character value
                    // keeps its first 260. This also changes the caller's object.
                    if (matchChannelLookup.SourceChannel != null &&
                        matchChannelLookup.SourceChannel.Length > 260)
                    {
                        matchChannelLookup.SourceChannel = matchChannelLookup.SourceChannel.Substring(0, 260);
                    }

                    lookup.ChannelIn = matchChannelLookup.SourceChannel;
                    lookup.ChannelOut = matchChannelLookup.DestChannel;
                    lookup.WidthOut = matchChannelLookup.DestWidthString;
                    lookup.LengthOut = matchChannelLookup.DestLengthString;
                    lookup.SurfaceOut = matchChannelLookup.DestSurface;
                    lookup.PrinterName = matchChannelLookup.DestPrinter;
                }

                try
                {
                    var rows = await ifContext.SaveChangesAsync();
                    // The cache is cleared only after a successful save, so later reads do not use
                    // stale lookups.
                    CachedLookups.Clear();
                    return rows;
                }
                catch (Exception)
                {
                    // A failed save returns null and keeps the cache.
                    return null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
        finally
        {
            // The release is in a finally block, so a thrown exception cannot leave the semaphore
            // held.
            lookupSemaphoreSlim.Release();
        }
    }
}

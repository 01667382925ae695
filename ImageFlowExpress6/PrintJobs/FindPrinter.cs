/*
 * Chooses a minilab for a print order by matching each print job against lookup rows that map a
 * source minilab's channels or sizes to a destination printer. GetMinilab tries the available
 * minilabs in list order, loads their lookups, and asks GetEmptyMatchChannelsUpdateJobs for the
 * jobs it cannot match. That call also rewrites each matched job's channel or size, printer name
 * and output surface in place. The first minilab with no misses is returned. Otherwise the last
 * minilab's misses are added to the shared MissingChannels bag and summarised in the returned
 * message, and a later successful pick empties that bag.
 */
using System.Collections.Concurrent;
using System.Text;
using IfCommonData;
using IfCommonData.Matching;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using ImageFlowData66.Data;

namespace ImageFlowExpress6.PrintJobs
{
    public static class FindPrinter
    {
        /// <summary>
        /// Shared by every call in the process: misses from all orders pile up here and are all
        /// cleared as soon as any order finds a printer, so it holds only misses since the last
        /// success.
        /// </summary>
        public static ConcurrentBag<MatchChannelLookupBase> MissingChannels { get; set; } = new();

        /// <summary>
        /// Returns the chosen minilab with its name as the message, or null with a status message;
        /// an empty list returns at once without reading any lookups.
        /// </summary>
        public static async Task<(MinilabOutput?, string)>
            GetMinilab(PrintingJob printingJob, 
                List<MinilabOutput> availableMinilabs)
        {
            if (!availableMinilabs.Any())
            {
                return (null, "Waiting for available printer");
            }

            var isMetric = false;
            // MinilabType "H" switches matching and miss records to millimetre sizes; any other
            // value, null included, uses inches.
            if (printingJob.MinilabInputJob.MinilabType == "H")
            {
                isMetric = true;
            }
            
            return await GetMinilab(availableMinilabs,
                printingJob.MinilabInputJob.MinilabName, printingJob.PrintOrder, isMetric);
        }
        
        
        static async Task<(MinilabOutput?, string)> GetMinilab(
            List<MinilabOutput> availableMinilabs,
            string minilabSourceName, PrintOrder printOrder, bool isMetric)
        {
            var msg = string.Empty;
            List<MatchChannelLookupBase> emptyChannels = new();
            IImageflowData data = new DataV66();

            // Minilabs are tried in list order and the first whose lookups match every job wins.
            // Jobs are updated in place on each attempt, before it is known whether that minilab
            // is chosen.
            foreach (var minilabWaiting in availableMinilabs)
            {
                var lookups = 
                    await data.GetLookupsAsync(minilabSourceName, minilabWaiting.MinilabName);

                // A null result ends the search for every remaining minilab, not only this one,
                // whereas an empty list is handled below as matching nothing.
                if (lookups == null)
                {
                    return (null, "Missing lookup error");
                }

                emptyChannels = GetEmptyMatchChannelsUpdateJobs(minilabSourceName, printOrder, lookups, isMetric);

                if (!emptyChannels.Any())
                {
                    // A success clears all recorded misses, including those left by other orders.
                    ClearMissingChannels();
                    msg = minilabWaiting.MinilabName;
                    return (minilabWaiting, msg);
                }  
            }

            // After the loop emptyChannels holds only the last minilab's misses; they are recorded
            // and reported only while at least one target output is enabled.
            if (Main.MinilabOutputData.TargetOutputs.Count(p => p.IsEnabled) > 0)
            {
                if (emptyChannels.Any())
                {
                    AddMissingChannels(emptyChannels);
                    msg = GetMissingMsg(emptyChannels!);
                }
            }
            else
            {
                msg = "Waiting for printer..";
            }

            return (null, msg);

        }

        static (bool, bool) GetChannels(IList<MatchChannelLookupBase> matchChannelLookups)
        {
            // One row with a non-null, non-empty channel is enough to set the flag and switch
            // matching to channels for the whole list.
            var sourceChannelExists = matchChannelLookups
                .Any(p => p.SourceChannel != null && p.SourceChannel.Any());

            var destChannelExists = matchChannelLookups
                .Any(p => p.DestChannel != null && p.DestChannel.Any());

            return new(sourceChannelExists, destChannelExists);
        }

        static string GetMissingMsg(List<MatchChannelLookupBase> emptyChannels)
        {
            var sb = new StringBuilder();
            // Example: two misses give "Cannot match 2:" followed by each miss's source channel,
            // length and width, space-separated; a null channel prints as nothing.
            sb.Append($"Cannot match {emptyChannels.Count}:");

            foreach (var item in emptyChannels)
            {
                sb.Append($" {item.SourceChannel} {item.SourceLength} {item.SourceWidth}");
            }

            return sb.ToString();
        }

        static List<MatchChannelLookupBase> GetEmptyMatchChannelsUpdateJobs(
            string minilabSource,
            PrintOrder printOrder, 
            List<MatchChannelLookupBase> lookups,
            bool isMetric)
        {
            Dictionary<PrintJob, MatchChannelLookupBase?> printJobDictionary;
            List<MatchChannelLookupBase> emptyChannels = new();
            // With no lookup rows every job becomes a miss, and no job is updated.
            if (!lookups.Any())
            {
                var jobLookups =
                    printOrder.PrintJobs
                        .Select(printJob => GetMatchChannelLookups(minilabSource, printJob, isMetric));

                return GetEmpties(jobLookups); 
            }

            var (sourceChannelExists, destChannelExists) = GetChannels(lookups);

            // Channel matching takes priority over size matching whenever any row carries a source
            // channel; without one, isMetric picks millimetre or inch sizes.
            if (sourceChannelExists)
            {
                printJobDictionary = FindLookupFromSourceChannel(lookups, printOrder.PrintJobs);
            }
            else if(isMetric)
            {
                printJobDictionary = FindLookupFromSourceSizeMm(lookups, printOrder.PrintJobs);
            }
            else
            {
                printJobDictionary = FindLookupFromSourceSizeInch(lookups, printOrder.PrintJobs);
            }

            // Either each matched job gets its row's destination channel, or, if no row has one,
            // its width and length are replaced from the row's destination strings.
            if (destChannelExists)
            {
                foreach (var item in printJobDictionary)
                {
                    if (item.Value != null && item.Value.DestChannel != null)
                    {
                        item.Key.Channel = item.Value.DestChannel;
                    }
                }
            }
            else // update print sizes only if channels not found
            {
                foreach (var item in printJobDictionary)
                {

                    if (item.Value != null)
                    {
                        var widthString = item.Value.DestWidthString;
                        var lengthString = item.Value.DestLengthString;

                        if (widthString != null)
                        {
                            // double.Parse uses the current culture and throws on text it cannot
                            // read, which ends the whole search; the parsed values go into the
                            // inch properties in both metric and inch modes.
                            item.Key.WidthIn = double.Parse(widthString);
                        }

                        if (lengthString != null)
                        {
                            item.Key.LengthIn = double.Parse(lengthString);
                        }
                    }
                }
            }
            
            //update print job PrinterName and SurfaceOut,
            //the printer's linkage to match the lab job
            foreach (var item in printJobDictionary)
            {

                if (item.Value != null)
                {
                    PrintJob printJob = item.Key;
                    printJob.PrinterName = item.Value.DestPrinter;
                    printJob.SurfaceOut = item.Value.DestSurface;
                }
            }
            
            // Every job has a key because each Find method adds one entry per job, so the indexer
            // does not throw; a null value marks a job with no matching row.
            var unmatchedJobs = printOrder.PrintJobs
                .Where(printJob => printJobDictionary[printJob] == null);

            var unmatchedLookups =
                unmatchedJobs.Select(printJob => GetMatchChannelLookups(minilabSource, printJob, isMetric));

            return GetEmpties(unmatchedLookups);
            
            // Appends to the emptyChannels list declared above and removes duplicates with the
            // lookup type's own equality, so equal misses from jobs sharing a channel and size can
            // appear once.
            List<MatchChannelLookupBase> GetEmpties(IEnumerable<List<MatchChannelLookupBase>> lookupLists)
            {
                foreach (var item in lookupLists)
                {
                    emptyChannels.AddRange(item);
                }

                return emptyChannels.Distinct().ToList();
            }
        }

        static List<MatchChannelLookupBase> GetMatchChannelLookups(string minilabSource,
            PrintJob printJob, bool isMetric)
        {
            var matchChannelLookups = new List<MatchChannelLookupBase>();

            // A job with two channels yields two misses of the same size and surface; a job with
            // none yields one miss whose channel is null.
            if(printJob.Channels.Any())
            {
                foreach (var channel in printJob.Channels)
                {
                    MatchChannelLookupBase matchChannelLookup;
                    if (isMetric)
                    {
                        matchChannelLookup = 
                            new(minilabSource, 
                            channel, printJob.WidthMm, printJob.LengthMm, printJob.SurfaceIn);
                    }
                    else
                    {
                        matchChannelLookup = new(minilabSource, channel, 
                            printJob.WidthIn, printJob.LengthIn, printJob.SurfaceIn);
                    }

                    matchChannelLookups.Add(matchChannelLookup);
                }
            } 
            else
            {
                MatchChannelLookupBase matchChannelLookup;
                if (isMetric)
                {
                    matchChannelLookup = new(minilabSource, null,
                    printJob.WidthMm, printJob.LengthMm, printJob.SurfaceIn);
                }
                else
                {
                    matchChannelLookup = new(minilabSource, null,
                    printJob.WidthIn, printJob.LengthIn, printJob.SurfaceIn);
                }
                matchChannelLookups.Add(matchChannelLookup);
            }

            return matchChannelLookups;
        }
        
        
        
        static Dictionary<PrintJob, MatchChannelLookupBase?>
            FindLookupFromSourceChannel(List<MatchChannelLookupBase> lookups,
                IList<PrintJob> printJobs)
        {
            var dict = new Dictionary<PrintJob, MatchChannelLookupBase?>();

            // Grouping only sets the visiting order; each job is still matched and added on its
            // own.
            var jobsByChannels = printJobs.GroupBy(p => p.Channels);

            foreach (var item in jobsByChannels)
            {
                var channels = item.Key;
                var channelJobs = item.ToList();

                foreach (var printJob in channelJobs)
                {
                    // Every job gets an entry first, null until a match is found; Add throws if
                    // the same job object appears twice in the list.
                    dict.Add(printJob, null);

                    // The job's channels are tried in their own order and the first with a row of
                    // equal source channel wins, taking the first such row in lookup order.
                    // Example: if only the second channel has a row, that row is taken.
                    foreach (var match in
                             channels.Select(channel =>
                                     lookups.FirstOrDefault(p => p.SourceChannel == channel))
                                 .OfType<MatchChannelLookupBase>())
                    {
                        dict[printJob] = match;
                        break;
                    }
                }
            }

            return dict;
        }
        
        static Dictionary<PrintJob, MatchChannelLookupBase?> FindLookupFromSourceSizeInch(
            List<MatchChannelLookupBase> lookups,
            IList<PrintJob> printJobs)
        {
            var dict = new Dictionary<PrintJob, MatchChannelLookupBase?>();

            var printJobsQry = printJobs.GroupBy(p => new { p.WidthIn, p.LengthIn, p.SurfaceIn});

            foreach (var item in printJobsQry)
            {
                var sizeJobs = item.ToList();

                foreach (var printJob in sizeJobs)
                {
                    dict.Add(printJob, null);
                    MatchChannelLookupBase? matchLookup = null;

                    // A job with no input surface matches any surface; otherwise the row's surface
                    // must be equal too. Sizes compare exactly, width to width and length to
                    // length, so a 4 by 6 job does not match a 6 by 4 row.
                    if (printJob.SurfaceIn == null)
                    {
                        matchLookup = lookups.FirstOrDefault(p => p.SourceLength.Equals(printJob.LengthIn)
                                                                  && p.SourceWidth.Equals(printJob.WidthIn));
                    }
                    else
                    {
                        matchLookup = lookups.FirstOrDefault(p => p.SourceLength.Equals(printJob.LengthIn)
                                                                  &&
                                                                  p.SourceWidth.Equals(printJob.WidthIn)
                                                                  &&
                                                                  p.SourceSurface == printJob.SurfaceIn);
                    }

                    if (matchLookup != null)
                    {
                        dict[printJob] = matchLookup;
                    }
                }
            }

            return dict;
        }

        static Dictionary<PrintJob, MatchChannelLookupBase?> FindLookupFromSourceSizeMm(
            List<MatchChannelLookupBase> lookups,
            IList<PrintJob> printJobs)
        {
            var dict = new Dictionary<PrintJob, MatchChannelLookupBase?>();

            var printJobsQry = printJobs.GroupBy(p => new { p.WidthMm, p.LengthMm, p.SurfaceIn });

            foreach (var item in printJobsQry)
            {
                var sizeJobs = item.ToList();

                foreach (var printJob in sizeJobs)
                {
                    dict.Add(printJob, null);

                    MatchChannelLookupBase? matchLookup;

                    // Same rule as the inch search, compared against the job's millimetre sizes.
                    if (printJob.SurfaceIn == null)
                    {
                        matchLookup = lookups.FirstOrDefault(p => p.SourceLength.Equals(printJob.LengthMm)
                                                                  && p.SourceWidth.Equals(printJob.WidthMm));
                    }
                    else
                    {
                        matchLookup = lookups.FirstOrDefault(p => p.SourceLength.Equals(printJob.LengthMm)
                                                                  &&
                                                                  p.SourceWidth.Equals(printJob.WidthMm)
                                                                  &&
                                                                  p.SourceSurface == printJob.SurfaceIn);
                    }

                    if (matchLookup != null)
                    {
                        dict[printJob] = matchLookup;
                    }
                }
            }

            return dict;
        }
        
        static void AddMissingChannels(List<MatchChannelLookupBase> missingChannels)
        {
            foreach (var matchChannelLookup in missingChannels)
            {
                // A miss is deduplicated on source, channel, width, length and surface, so two
                // surfaces of one size are recorded apart.
                if (!MissingChannels.Where(p => p.MinilabSource == matchChannelLookup.MinilabSource
                                               && p.SourceChannel == matchChannelLookup.SourceChannel
                                               && p.SourceWidth.Equals(matchChannelLookup.SourceWidth)
                                               && p.SourceLength.Equals(matchChannelLookup.SourceLength)
                                               && p.SourceSurface == matchChannelLookup.SourceSurface)
                        .Any())
                {
                    MissingChannels.Add(matchChannelLookup);
                }
            }
        }

        static void ClearMissingChannels()
        {
            // Drains the shared bag one item at a time until it reports empty.
            while (MissingChannels.Any())
            {
                MissingChannels.TryTake(out var _);
            }
        }

    }
}

/*
 * Reads a print order from a folder's command.nhf file, which is split into bracketed sections of
 * key=value lines. GetOrder checks that the file exists and passes it to GetOrdersFromFile. That
 * method turns the [Order] section into order-level settings and each [Frame] section into one
 * print job. Jobs with no backprint text of their own take the order's text and are grouped under
 * the order number, then sorted. The _folder field is overwritten on each GetOrder call and read
 * later within that same call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Serilog;

namespace TextFileReader
{
    public class NhfReader
    {
        /// <summary>
        /// Set by each GetOrder call and read by GetOrdersFromFile; empty until the first call.
        /// </summary>
        private string _folder = string.Empty;
        /// <summary>
        /// Chooses whether the order number comes from the jobid key or from the folder name; the
        /// parameterless constructor leaves it at the enum's default value.
        /// </summary>
        private readonly IfCommonData.Enums.OrderNameMode _orderNameMode;

        public NhfReader()
        {
        }

        public NhfReader(IfCommonData.Enums.OrderNameMode orderNameMode)
        {
            _orderNameMode = orderNameMode;
        }
        /// <summary>
        /// Returns the parsed order and sets jpgCount to the number of print jobs, which is one per
        /// [Frame] section. Throws NullReferenceException when command.nhf is absent or when no
        /// frame produced a job. For folder C:\orders\A123 the folder name passed on is A123.
        /// </summary>
        public IfCommonData.PrintOrders.PrintOrder GetOrder(string folder, out int jpgCount)
        {
            _folder = folder;
            var folderName = Path.GetFileNameWithoutExtension(folder);
            var commandFilename = Path.Combine(_folder, "command.nhf");
            if (!File.Exists(commandFilename))
            {
                jpgCount = 0;
                throw new NullReferenceException("command.nhf not found");
            }

            var printOrder = GetOrdersFromFile(folderName, commandFilename, _orderNameMode);
            if (!printOrder.PrintJobs.Any())
            {
                throw new NullReferenceException("No print jobs");
            }
            // Jobs come back in PrintJob's own comparison order rather than the order of frames in
            // the file.
            printOrder.PrintJobs.Sort();

            jpgCount = printOrder.PrintJobs.Count;
            return printOrder;
        }

        private IfCommonData.PrintOrders.PrintOrder GetOrdersFromFile(string folderName, string commandFilename, IfCommonData.Enums.OrderNameMode orderNameMode)
        {
            var lines = Helper.GetLines(commandFilename);
            var orderLines = new List<string>();
            var isOrderSection = false;
            foreach (var line in lines)
            {
                // A header line switches the section: only a header containing [Order]
                // (case-sensitive) turns collection on, and any other header turns it off. The
                // [Order] header itself is also collected, but it yields no pair unless it
                // contains '='.
                if (Helper.IsHeader(line))
                {
                    if (line.Contains("[Order]"))
                    {
                        isOrderSection = true;
                    }
                    else
                    {
                        isOrderSection = false;
                    }
                }
                if (isOrderSection && !string.IsNullOrEmpty(line))
                {
                    orderLines.Add(line);
                }
            }
            // The whole file is scanned a second time for frames, so [Order] and [Frame] sections
            // may appear in either order.
            var printOrder = GetOrder(folderName, orderLines, orderNameMode);
            var printJobs = GetFrames(lines);

            if (string.IsNullOrEmpty(printOrder.OrderNumber))
            {
                printOrder.OrderNumber = Path.GetFileNameWithoutExtension(_folder);
            }

            foreach (var printJob in printJobs)
            {
                // A frame's own backprint wins; the order-level text fills only lines that are
                // empty or missing.
                if (string.IsNullOrEmpty(printJob.BackprintLine1))
                {
                    printJob.BackprintLine1 = printOrder.BackprintLine1;
                }
                if (string.IsNullOrEmpty(printJob.BackprintLine2))
                {
                    printJob.BackprintLine2 = printOrder.BackprintLine2;
                }
                // Every job is grouped under the order number, whichever mode produced it.
                printJob.Group = printOrder.OrderNumber;
                printOrder.PrintJobs.Add(printJob);
            }
            return printOrder;
        }

        /// <summary>
        /// Builds the order-level settings from the [Order] lines. Keys are matched
        /// case-insensitively by lowering them, but the dictionary itself is case-sensitive. An
        /// exactly repeated key therefore throws ArgumentException, while CmsFlag and cmsflag can
        /// both be stored.
        /// </summary>
        private static IfCommonData.PrintOrders.PrintOrder GetOrder(string folderName, IEnumerable<string> lines, IfCommonData.Enums.OrderNameMode orderNameMode)
        {
            var pairs = new Dictionary<string, string>();
            foreach (var pair in lines.Select(l => SplitLine(l)).Where(p => p != null))
            {
                pairs.Add(pair.Item1, pair.Item2);
            }
            // CmsFlag is on unless the value is off in any letter case; a missing key gives null,
            // which also counts as on.
            var cmsFlag = pairs.Where(p => p.Key.ToLower() == "cmsflag").Select(p => p.Value.ToLower()).FirstOrDefault();
            var returnValues = new IfCommonData.PrintOrders.PrintOrder
            {
                CmsFlag = cmsFlag != "off",
                PaperFittingFlag = pairs.Where(p => p.Key.ToLower() == "paperfittingflag").Select(p => p.Value).FirstOrDefault()
            };
            // In OrderId mode a blank or missing jobid falls back to the current local time as a
            // culture-dependent short time string such as 14:05.
            if (orderNameMode == IfCommonData.Enums.OrderNameMode.OrderId)
            {
                var orderNumber = pairs.Where(p => p.Key.ToLower() == "jobid").Select(p => p.Value).FirstOrDefault();

                if (!string.IsNullOrWhiteSpace(orderNumber))
                {
                    returnValues.OrderNumber = orderNumber;
                }
                else
                {
                    returnValues.OrderNumber = DateTime.Now.ToShortTimeString();
                }
            }
            else
            {
                returnValues.OrderNumber = folderName;
            }
            GetBackprint(pairs, out var backprintLine1, out var backprintLine2);
            returnValues.BackprintLine1 = backprintLine1;
            returnValues.BackprintLine2 = backprintLine2;
            return returnValues;
        }
        /// <summary>
        /// Cuts the lines into blocks, one per [Frame] section (header matched case-insensitively),
        /// and turns each block into a job. Any header ends the current block, and the last block
        /// is flushed after the loop. The header line stays in its block but is dropped by
        /// SplitLine unless it holds '='.
        /// </summary>
        private List<IfCommonData.PrintOrders.PrintJob> GetFrames(ReadOnlySpan<string> lines)
        {
            var returnValues = new List<IfCommonData.PrintOrders.PrintJob>();
            var frames = new List<string>();
            var isFrameSection = false;
            foreach (var line in lines)
            {
                if (Helper.IsHeader(line))
                {
                    if (frames.Any())
                    {
                        var printJob = GetFrame(frames.ToArray());
                        returnValues.Add(printJob);
                        frames = new List<string>();
                    }
                    if (line.ToLower().Contains("[frame]"))
                    {
                        frames = new List<string>();
                        isFrameSection = true;
                    }
                    else
                    {
                        isFrameSection = false;
                    }
                }
                if (isFrameSection)
                {
                    frames.Add(line);
                }
            }
            if (frames.Any())
            {
                returnValues.Add(GetFrame(frames.ToArray()));
            }
            return returnValues;
        }

        /// <summary>
        /// Looks up backprint1 and backprint2 case-insensitively; a missing key leaves that output
        /// null.
        /// </summary>
        private static void GetBackprint(Dictionary<string, string> pairs, out string backprintLine1, out string backprintLine2)
        {
            backprintLine1 = pairs.Where(p => p.Key.ToLower() == "backprint1").Select(p => p.Value).FirstOrDefault();
            if (backprintLine1 == null)
            {
                backprintLine1 = null;
            }

            backprintLine2 = pairs.Where(p => p.Key.ToLower() == "backprint2").Select(p => p.Value).FirstOrDefault();
            if (backprintLine2 == null)
            {
                backprintLine2 = null;
            }
        }

        /// <summary>
        /// Splits at the first '=' only, so a=b=c gives key a and value b=c. Nothing is trimmed, so
        /// "key = value" stores a key with a trailing space. Lines without '=' return null, and the
        /// callers skip them.
        /// </summary>
        private static Tuple<string,string> SplitLine(ReadOnlySpan<char> line)
        {
            if (!line.Contains('=')) return null;
            var length = line.Length;
            var pos = line.IndexOf('=');
            var key = line.Slice(0, pos);
            var value = line.Slice(pos + 1, length - pos - 1);
            return new Tuple<string, string>(key.ToString(), value.ToString());
        }

        /// <summary>
        /// Turns one frame block into a job. A missing filename throws, while framenum and
        /// repeatnum become 0 when they are missing or not integers. The destination file name
        /// starts out equal to the source name.
        /// </summary>
        private IfCommonData.PrintOrders.PrintJob GetFrame(ReadOnlySpan<string> lines)
        {
            var pairs = new Dictionary<string, string>();
            foreach (var line in lines)
            {
                var pair = SplitLine(line);
                if (pair != null)
                {
                    pairs.Add(pair.Item1, pair.Item2);
                }
            }
            int.TryParse(pairs.Where(p => p.Key.ToLower() == "framenum").Select(p => p.Value).FirstOrDefault(),
                    out var imageId);
            var imageFilename = pairs.Where(p => p.Key.ToLower() == "filename").Select(p => p.Value).FirstOrDefault();

            if(imageFilename == null)
            {
                throw new NullReferenceException("Filename is missing from NHF file");
            }
            int.TryParse(pairs.Where(p => p.Key.ToLower() == "repeatnum").Select(p => p.Value).FirstOrDefault(), out var repeatsNormal);
            System.Console.WriteLine($"Quantity={repeatsNormal}");
            var printJob = new IfCommonData.PrintOrders.PrintJob(imageId, imageFilename, repeatsNormal);
            GetBackprint(pairs, out var backprintLine1, out var backprintLine2);
            printJob.BackprintLine1 = backprintLine1;
            printJob.BackprintLine2 = backprintLine2;

            printJob.DestFilename = printJob.ImageFilename;
            // Parsing uses the invariant culture, so the decimal separator is a dot on any machine.
            // A failed parse gives 0 mm.
            double.TryParse(pairs.Where(p => p.Key.ToLower() == "paperlength").Select(p => p.Value).FirstOrDefault(), NumberStyles.Float, CultureInfo.InvariantCulture, out var length);
            printJob.LengthMm = length;
            double.TryParse(pairs.Where(p => p.Key.ToLower() == "paperwidth").Select(p => p.Value).FirstOrDefault(), NumberStyles.Float, CultureInfo.InvariantCulture, out var width);
            printJob.WidthMm = width;
            var surface = pairs.Where(p => p.Key.ToLower() == "surface").Select(p => p.Value).FirstOrDefault();
            // A blank surface leaves SurfaceIn at whatever value PrintJob sets by default.
            if(!string.IsNullOrWhiteSpace(surface))
            {
                printJob.SurfaceIn = surface;
            }
            return printJob;
        }

    }
}

/*
 * Reads an order from an .nto settings file, in which each section whose header starts with ATT
 * (case-sensitive) describes one print job. The order number is the file name without its
 * extension. Jobs are numbered from 1 in the order their sections appear.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TextFileReader
{
    public class NtoReader
    {
        /// <summary>
        /// Sets jpgCount to the number of ATT sections read, and throws when the path is null or
        /// the file does not exist. A COPY value that is not an integer gives 0 copies.
        /// </summary>
        public IfCommonData.PrintOrders.PrintOrder GetOrder(string filename, out int jpgCount)
        {
            if (filename == null || !File.Exists(filename))
            {
                throw new Exception("Missing nto file");
            }

            var settings = Helper.GetSettings(filename);
            var order = new IfCommonData.PrintOrders.PrintOrder();
            order.OrderNumber = Path.GetFileNameWithoutExtension(filename);
            var frames = settings.Where(p => p.Header.StartsWith("ATT")).Select(p => p.Settings);
            jpgCount = 0;
            var index = 0;
            foreach (var frame in frames)
            {
                var frameFilename = frame["FILENAME"];
                int.TryParse(frame["COPY"], out var repeats);
                var printJob = new IfCommonData.PrintOrders.PrintJob(++index, frameFilename, repeats);
                order.PrintJobs.Add(printJob);
                printJob.DestFilename = frameFilename;
                jpgCount++;
                var printSize = frame["PRINTSIZE"];

                PrintSize(printSize, out var printJobLength, out var printJobWidth);
                printJob.LengthMm = printJobLength;
                printJob.WidthMm = printJobWidth;

                printJob.Quantity = repeats;

                printJob.Channels.Add(frame["CH"]);

                printJob.SurfaceIn = frame["SURFASE"];
                printJob.BackprintLine1 = frame["CVP1"];
                printJob.BackprintLine2 = frame["CVP2"];
            }
            return order;
        }

        /// <summary>
        /// Reads a size like 89x127mm as length 89 and width 127, parsed with the invariant
        /// culture. Input that does not split into exactly two parts on a lowercase x gives 0 for
        /// both sides; a part that fails to parse gives 0 for that side.
        /// </summary>
        private void PrintSize(string input, out double length, out double width)
        {
            var both = input.Replace("mm", "").Split('x');
            if (both.Length == 2)
            {
                double.TryParse(both[0], NumberStyles.Float, CultureInfo.InvariantCulture, out length);
                double.TryParse(both[1], NumberStyles.Float, CultureInfo.InvariantCulture, out width);
            }
            else
            {
                length = 0;
                width = 0;
            }
        }
    }
}

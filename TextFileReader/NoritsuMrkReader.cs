/*
 * Reads a print order from a folder by counting the JPG files anywhere beneath it, then parsing
 * MISC/AUTPRINT.MRK into a PrintOrder. The public GetOrder stores the folder in _folder before the
 * private overload runs, because GetFrame resolves image paths against it. Header settings come
 * from the [HDR] section, and each [JOB] section becomes one PrintJob. The order number falls back
 * through several sources, ending with the folder's name.
 */
using IfCommonData.PrintOrders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace TextFileReader
{
    public class NoritsuMrkReader
    {
        /// <summary>
        /// Set by the public GetOrder on each call. GetFrame and the order-number fallback read it,
        /// so the private parsing must not run before it is set.
        /// </summary>
        private string _folder;

        public NoritsuMrkReader()
        {

        }


        /// <summary>
        /// Returns null when the folder is null or missing, when the mark file is absent, or when
        /// reading it throws. jpgCount is set in every case, and is 0 when counting throws.
        /// </summary>
        public PrintOrder? GetOrder(string folder, out int jpgCount)
        {
            jpgCount = 0;
      

            if (folder == null)
                return null;

            if (!Directory.Exists(folder))
                return null;

            try
            {
                var jpgs = Directory.GetFiles(folder, "*.jpg", SearchOption.AllDirectories);
                jpgCount = jpgs.Count();
            }
            catch (Exception)
            {

                jpgCount= 0;
            }

          


            _folder = folder;
            

            string filePath = Path.Combine(_folder, "MISC", "AUTPRINT.MRK");

            if (!File.Exists(filePath))
                return null;

            ReadOnlySpan<string> lines;

            try
            {
                lines = Helper.GetLines(filePath);
            }
            catch (Exception)
            {

                return null;
            }

        





            var order = GetOrder(lines);

            // The private parser never returns null. When no order number came from the file, the
            // folder's last name segment is used, so a folder path ending in A12 gives A12.
            if (string.IsNullOrEmpty(order.OrderNumber))
            {
                order.OrderNumber = Path.GetFileNameWithoutExtension(_folder);
            }


            return order;


        }

        /// <summary>
        /// Only lines inside the [HDR] section are collected. Each header line switches collecting
        /// on or off, and the [HDR] header line itself is collected as well.
        /// </summary>
        private PrintOrder GetOrder(ReadOnlySpan<string> lines)
        {
            var filteredLines = new List<string>();
            var readline = false;

            foreach (var line in lines)
            {
                if (Helper.IsHeader(line))
                {
                    if (line.ToUpper().Contains("[HDR]"))
                        readline = true;
                    else
                        readline = false;
                }

                if (readline == true && !string.IsNullOrEmpty(line))
                    filteredLines.Add(line);
            }

            var dic = new Dictionary<string, string>();

            foreach (var line in filteredLines)
            {
                // Lines that do not split into exactly two parts are dropped, including those
                // whose value contains '='.
                var items = line.Split('=');
                if (items.Length == 2)
                {
                    // VUQ RGN keys are skipped; of any other key repeated within the section the
                    // first value is kept.
                    if (items[0].ToUpper().Trim() != "VUQ RGN")
                        dic.TryAdd(items[0].Trim(), items[1].Trim());
                }
            }

            var printOrder = new PrintOrder();

            // Key lookups ignore case, but the values are lower-cased. As a result, the printer,
            // print size, customer name and header order number all come out in lower case.
            var printer = dic.Where(p => p.Key.ToUpper() == "PRT PCH").Select(p=> p.Value.ToLower()).FirstOrDefault();
            var printSizesPath = dic.Where(p => p.Key.ToUpper() == "PRT PSL").Select(p => p.Value.ToLower()).FirstOrDefault();
            if (printSizesPath != null)
            {
                printOrder.Printsize = GetParameter(printSizesPath);
            }
            // Jobs are built before the order number is chosen, because the first job's
            // BackprintLine1 is the second fallback.
            printOrder.PrintJobs = GetFrames(printOrder, lines);
            var name = dic.Where(p => p.Key.ToUpper() == "USR NAM").Select(p => p.Value.ToLower()).FirstOrDefault();
            if (name != null)
                printOrder.CustomerName = name.Replace("\"", "");
            var orderNumber = dic.Where(p => p.Key.ToUpper() == "USR CID").Select(p => p.Value.ToLower()).FirstOrDefault();
            if (orderNumber != null)
                printOrder.OrderNumber = orderNumber.Replace("\"","");
            else
            {
                var backPrint=  printOrder.PrintJobs.FirstOrDefault()?.BackprintLine1;
                if(!string.IsNullOrEmpty(backPrint))
                    printOrder.OrderNumber = backPrint;
                else
                {
                    // This is the last fallback. A telephone value with exactly three
                    // comma-separated parts yields its third part, so a,b,"123" gives 123. Any
                    // other part count leaves the number unset.
                    var telephone = dic.Where(p => p.Key.ToUpper() == "USR TEL").Select(p => p.Value.ToLower()).FirstOrDefault()?.Split(',');
                    if (telephone != null && telephone.Length == 3)
                        printOrder.OrderNumber = telephone[2].Replace("\"", "");
                }

            }

            foreach (var prJob in printOrder.PrintJobs)
            {
                // Every job gets the same channel, which is null when the header has no PRT PCH
                // key.
                prJob.Channels.Add(printer);
            }

         



            return printOrder;
        }

        /// <summary>
        /// Splits the lines into one group per [JOB] section, with the [JOB] header line included.
        /// Reaching any header flushes the group collected so far. The last group is flushed after
        /// the loop, since no header follows it.
        /// </summary>
        private List<PrintJob> GetFrames(PrintOrder printOrder, ReadOnlySpan<string> lines)
        {
            var jobs = new List<PrintJob>();

            var frame = new List<string>();
            var readline = false;

            foreach (var line in lines)
            {
                if (Helper.IsHeader(line))
                {
                    if (frame.Any())
                    {
                        jobs.Add(GetFrame(printOrder, frame));
                        frame = new List<string>();
                    }

                    if (line.ToUpper().Contains("[JOB]"))
                    {
                        frame = new List<string>();
                        readline = true;
                    }
                    else
                        readline = false;
                }

                if (readline == true)
                    frame.Add(line);
            }

            if (frame.Any())
                jobs.Add(GetFrame(printOrder, frame));


            return jobs;

        }

        private PrintJob GetFrame(PrintOrder printOrder, List<string> lines)
        {
            var dic = new Dictionary<string, string>();


           

            foreach (var line in lines)
            {
                string[] items;
                // Angle brackets are removed before splitting, so a line PRT QTY=<2> yields the
                // value 2.
                if (line.Contains("<") || line.Contains(">"))
                {
                    items = line.Replace("<", "").Replace(">", "").Split('=');
                }
                else
                {
                    items = line.Split('=');
                }
                if (items.Length == 2)
                {
                    if (items[0].ToUpper().Trim() != "VUQ RGN")
                        dic.TryAdd(items[0].Trim(), items[1].Trim());
                }
            }

            // A missing or unparsable PID or quantity becomes 0 through TryParse's out value.
            int.TryParse(dic.Where(p => p.Key.ToUpper() == "PRT PID").Select(p => p.Value).FirstOrDefault(), out int psID);

            // Image paths are resolved against _folder, which the public GetOrder sets.
            var path = Helper.GetPath(dic.Where(p => p.Key.ToUpper() == "IMG SRC").Select(p => p.Value).FirstOrDefault(), _folder);

            int.TryParse(dic.Where(p => p.Key.ToUpper() == "PRT QTY").Select(p => p.Value).FirstOrDefault(), out int qty);

            return new PrintJob(psID, path, qty)
            {
                BackprintLine1 = Helper.GetBackPrint(dic.Where(p => p.Key.ToUpper() == "PRT CVP1").Select(p => p.Value).FirstOrDefault() ?? String.Empty),
                BackprintLine2 = Helper.GetBackPrint(dic.Where(p => p.Key.ToUpper() == "PRT CVP2").Select(p => p.Value).FirstOrDefault() ?? String.Empty)

            };
        }

        /// <summary>
        /// Returns the text between the first and last double quote. For a"4x6"b, the indexes are 1
        /// and 5, giving 4x6. With no quote or only one, Substring gets a negative length and
        /// throws, so an empty string is returned.
        /// </summary>
        private string GetSize(string input)
        {
            int startIndex = input.IndexOf("\"");
            int secondIndex = input.LastIndexOf("\"");

            try
            {
                return input.Substring(startIndex + 1, secondIndex - startIndex - 1);
            }
            catch (Exception)
            {
                return "";
            }
        }

        private string GetParameter(string input)
        {
            // Trims only leading and trailing quotes, so "4x6" becomes 4x6 while any inner quotes
            // stay.
            return input.Trim('"');

        }
    }

}

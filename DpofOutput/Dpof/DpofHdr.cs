/*
 * Builds the text of a DPOF order: one [HDR] section followed by one [JOB] section per image. The
 * header holds fixed generator and version lines, the current local time, and print size and
 * channel lines, with several lines switched by manufacturer. Epson output adds optional customer
 * name, auto-correct, email, a comment line and a duplex set count. Each image is turned into a
 * DpofJob, and its text is appended in list order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OMInterfaces;

namespace DpofOutput.Dpof
{
    internal class DpofHdr
    {
        // ReSharper disable once TooManyDependencies
        internal DpofHdr(
            Manufacturer manufacture,
            string channel,
            string? customerName,
            string? email,
            string? orderNumber,
            string? comment,
            string? imageFolder,
            string? printSize,
            IList<DpofImage> dpofImages,
            bool? autocorrect,
            int? duplexQty)
        {
            Manufacture = manufacture;
            Channel = channel;
            CustomerName = customerName;
            Email = email;
            OrderNumber = orderNumber;
            Comment = comment;
            ImageFolder = imageFolder;
            PrintSize = printSize;
            DpofImages = dpofImages;
            DuplexQty = duplexQty;
            AutoCorrect = autocorrect;
        }

        private Manufacturer Manufacture { get; }

        private string Channel { get; }
        private string? Comment { get; }
        private string? CustomerName { get; }
        private string? Email { get; }
        private string? OrderNumber { get; }
        private string? ImageFolder { get; }
        private string? PrintSize { get; }
        private bool? AutoCorrect { get; set; }

        private int? DuplexQty { get; }
        private IList<DpofImage> DpofImages { get; }

        /// <summary>
        /// Returns the whole order file as one string, with AppendLine line endings.
        /// </summary>
        public string Output()
        {
            var b = new StringBuilder();
            b.AppendLine("[HDR]");
            b.AppendLine("GEN REV = 01.10");
            if (Manufacture == Manufacturer.Epson)
            {
                b.AppendLine("GEN CRT = \"SEIKO EPSON\" -01.10");
            }
            else
            {
                b.AppendLine("GEN CRT = \"NORITSU KOKI\" -01.10");
            }

            // Local time with every part colon-separated, in the form yyyy:MM:dd:HH:mm:ss,
            // followed by a trailing space.
            b.AppendLine($"GEN DTM = {DateTime.Now:yyyy:MM:dd:HH:mm:ss} ");
            if (Manufacture == Manufacturer.Epson)
            {
                if (!string.IsNullOrWhiteSpace(CustomerName))
                {
                    b.AppendLine($"USR NAM = \"{CustomerName}\"");
                }

                // A null AutoCorrect writes no line; true writes 1 and false writes 0.
                if (AutoCorrect != null)
                {
                    b.AppendLine(AutoCorrect.GetValueOrDefault() ? "AUTO CORRECT = 1" : "AUTO CORRECT = 0");    
                }
            }

            b.AppendLine($"VUQ RGN = BGN");
            if (Manufacture == Manufacturer.Epson)
            {
                b.AppendLine("VUQ VNM = \"SEIKO EPSON\" -ATR \"Print Info\"");
            }
            else
            {
                b.AppendLine("VUQ VNM = \"NORITSU KOKI\" -ATR \"QSSPrint\"");
            }

            b.AppendLine("VUQ VER = 01.00");
            // The email line is Epson-only and skipped when the email is null or empty.
            if (Manufacture == Manufacturer.Epson && !string.IsNullOrEmpty(Email))
            {
                b.AppendLine("VUQ EML = \"" + Email + "\"");
            }

            b.AppendLine($"PRT PSL = NML -PSIZE \"{PrintSize}\"");
            b.AppendLine($"PRT PCH = {Channel}");
            if (Manufacture == Manufacturer.Epson)
            {
                b.AppendLine("GEN INP = \"KIOSK\"");
            }
            else
            {
                b.AppendLine("GEN INP = \"Other-M\"");
            }

            // comment
            if (Manufacture == Manufacturer.Epson)
            {
                // String concatenation treats a null part as empty, so txt is never null and holds
                // at least the single space.
                var txt = Comment + " " + CustomerName;
                // The comment and name together are passed through Truncate with a limit of 40.
                txt = txt?.Truncate(40);
                b.AppendLine($"CFG DSC = \"{txt}\" -ATR CMT");
            }

            if (Manufacture == Manufacturer.Epson)
            {
                // A null or non-positive count writes no line.
                if (DuplexQty != null && DuplexQty > 0)
                {
                    // Zero-padded to four digits, so a count of 2 writes "PRT SET = 0002".
                    b.AppendLine($"PRT SET = " + $"{DuplexQty:0000}");
                }
            }

            b.AppendLine("VUQ RGN = END");

            // Frame numbers start at 1 because the counter is pre-incremented for each job.
            var i = 0;
            foreach (var img in DpofImages)
            {
                var job = new DpofJob(
                    Manufacture,
                    ImageFolder!,
                    img,
                    ++i,
                    DuplexQty > 0,
                    img.OrigImage);
                b.Append(job.Output());
            }

            return b.ToString();
        }
    }
}

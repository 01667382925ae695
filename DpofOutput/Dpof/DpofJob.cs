/*
 * Renders one image as a DPOF [JOB] section. The section holds a three-digit frame number, an
 * optional quantity, the image source path relative to the order folder, and a vendor block.
 * Duplex jobs drop both the quantity and the backprint lines. Epson jobs also record the original
 * image name, shortened to at most 40 characters.
 */
using System;
using System.IO;
using System.Text;

namespace DpofOutput.Dpof
{
    internal class DpofJob
    {
        // ReSharper disable once TooManyDependencies
        internal DpofJob(
            Manufacturer manufacture,
            string imageFolder,
            DpofImage dpofImage,
            int frameNum,
            bool isDuplex,
            string? origImage)
        {
            Manufacture = manufacture;
            ImageFolder = imageFolder;
            Filename = dpofImage.Filename;
            Quantity = dpofImage.Quantity;
            FrameNum = frameNum;
            BackprintLine1 = dpofImage.BackprintLine1;
            BackprintLine2 = dpofImage.BackprintLine2;
            IsDuplex = isDuplex;
            OrigImage = origImage;
        }

        private Manufacturer Manufacture { get; set; }
        private string ImageFolder { get; set; }
        private string Filename { get; set; }
        private string? OrigImage { get; set; }
        private int FrameNum { get; set; }
        private int Quantity { get; set; }
        private bool IsDuplex { get; set; }
        private string? BackprintLine1 { get; set; }
        private string? BackprintLine2 { get; set; }

        public string Output()
        {
            // Only the name part of Filename is used; any directory in it is dropped.
            var shortfilename = Path.GetFileName(Filename);
            var b = new StringBuilder();
            // The leading empty line separates this section from the text before it.
            b.AppendLine("");
            b.AppendLine("[JOB]");
            // Zero-padded to three digits, so frame 7 writes "007".
            b.AppendLine($"PRT PID = {FrameNum:000}");
            b.AppendLine("PRT TYP = STD");
            if (!IsDuplex)
            {
                b.AppendLine($"PRT QTY = {Quantity}");
            }

            b.AppendLine("IMG FMT = EXIF2 -J");
            // The source path goes up one level from the order folder, and includes the image
            // subfolder only when one is set.
            if (string.IsNullOrWhiteSpace(ImageFolder))
            {
                b.AppendLine($"<IMG SRC = \"../{shortfilename}\">");
            }
            else
            {
                b.AppendLine($"<IMG SRC = \"../{ImageFolder}/{shortfilename}\">");
            }

            b.AppendLine($"VUQ RGN = BGN");

            if (Manufacture == Manufacturer.Epson)
            {
                b.AppendLine("VUQ VNM = \"SEIKO EPSON\" -ATR \"SureLab OrderController\"");
            }
            else
            {
                b.AppendLine("VUQ VNM = \"NORITSU KOKI\" -ATR \"QSSPrint\"");
            }

            b.AppendLine("VUQ VER = 01.00");
            // Backprint lines are written only for non-duplex jobs, and each only when it is not
            // empty or whitespace.
            if (!IsDuplex)
            {
                if (!string.IsNullOrWhiteSpace(BackprintLine1))
                {
                    b.AppendLine($"PRT CVP1 = 1 -STR \"{BackprintLine1}\"");
                }

                if (!string.IsNullOrWhiteSpace(BackprintLine2))
                {
                    b.AppendLine($"PRT CVP2 = 1 -STR \"{BackprintLine2}\"");
                }
            }

            // The check is on the short name of Filename, but the value written comes from
            // OrigImage.
            if (Manufacture == Manufacturer.Epson && !string.IsNullOrEmpty(shortfilename))
            {
                b.AppendLine($"IMG ORG = \"{ShortFileName(OrigImage!)}\"");
            }

            b.AppendLine("VUQ RGN = END");
            return b.ToString();
        }

        /// <summary>
        /// Keeps names of up to 37 characters unchanged; a longer name keeps its last 37 characters
        /// after a "..." prefix, so a 50-character name becomes "..." plus characters 13 to 49.
        /// </summary>
        private string ShortFileName(string filename)
        {
            string shortfn;
            if (filename.Length > 37)
            {
                try
                {
                    shortfn = "..." + filename.Substring(filename.Length - 37, 37);
                }
                catch (Exception)
                {
                    shortfn = string.Empty;
                }
            }
            else
            {
                shortfn = filename;
            }

            return shortfn;
        }
    }
}

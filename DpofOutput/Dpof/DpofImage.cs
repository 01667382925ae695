/*
 * Carries one image's file name, print quantity, two backprint lines and original image name into
 * the header and job sections.
 */
namespace DpofOutput.Dpof
{
    public class DpofImage
    {
        public string Filename;
        public int Quantity;
        public string BackprintLine1;
        public string BackprintLine2;

        /// <summary>
        /// Passed to DpofJob separately and written as the Epson IMG ORG line.
        /// </summary>
        public string OrigImage;

        // ReSharper disable once TooManyDependencies
        internal DpofImage(
            string filename,
            int quantity,
            string backprintLine1,
            string backprintLine2,
            string origImage)
        {
            Filename = filename;
            Quantity = quantity;
            BackprintLine1 = backprintLine1;
            BackprintLine2 = backprintLine2;
            OrigImage = origImage;
        }
    }
}

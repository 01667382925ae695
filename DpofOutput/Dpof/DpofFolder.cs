/*
 * Tracks the folder paths of one print order: setting the order folder derives the MISC folder and
 * the image folder from it. ImageRelativeFolder must already be set when OrderFolder is assigned,
 * because the image path is computed only at that moment.
 */
using System.IO;
using OMInterfaces;

namespace DpofOutput.Dpof
{
    internal class DpofFolder
    {
        private DpofFolder()
        {
        }

        internal string MiscFolder { get; private set; } = "MISC";
        internal string ImageFolder { get; set; } = string.Empty;

        private string _orderFolder = string.Empty;

        public DpofFolder(string imageRelativeFolder)
        {
            ImageRelativeFolder = imageRelativeFolder;
        }

        public string OrderFolder
        {
            get => _orderFolder;
            set
            {
                _orderFolder = value;
                // Combines with the current MiscFolder value, which starts as "MISC", so an order
                // folder "out/42" gives "out/42/MISC".
                MiscFolder = Path.Combine(_orderFolder, MiscFolder);
                // An empty or whitespace relative folder puts images directly in the order folder.
                if (string.IsNullOrWhiteSpace(ImageRelativeFolder))
                {
                    ImageFolder = OrderFolder;
                }
                else
                {
                    ImageFolder = Path.Combine(OrderFolder, ImageRelativeFolder);
                }
            }
        }

        internal string ImageRelativeFolder { get; set; }
    }
}

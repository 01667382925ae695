/*
 * Creates the on-disk folders for one order and returns a DpofFolder describing them. The order
 * path comes from DpofHelpers.GetOrderFolder, using the output root and extended-order flag given
 * at construction plus the print size and order number. The order folder is created first, then a
 * MISC subfolder and, when an image folder name is given, an image subfolder. Each failure is
 * rethrown as a plain Exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using OMInterfaces;

namespace DpofOutput.Dpof
{
    internal class DpofFolderCreate
    {
        private readonly bool _extendedOrder;
        private readonly string _outFolder;
        private const string MiscFolder = "MISC";

        internal DpofFolderCreate(
            string outFolder,
            bool extendedOrder)
        {
            _outFolder = outFolder;
            _extendedOrder = extendedOrder;
        }

        internal async Task<DpofFolder> CreateFolderAsync(
            string orderNumber,
            string printSize,
            string imageFolder)
        {
            string orderFolderPath;
            try
            {
                orderFolderPath = DpofHelpers.GetOrderFolder(
                    _outFolder,
                    _extendedOrder,
                    printSize,
                    orderNumber);
            }
            catch (Exception e)
            {
                // Path computation errors are wrapped with the original as the inner exception.
                throw new Exception("Cannot create folder", e);
            }

            // The image folder name must reach DpofFolder before OrderFolder is set, since that
            // setter derives ImageFolder from it.
            var dpofFolder = new DpofFolder(imageFolder);
            try
            {
                // The path returned by DirectoryCreateAsync becomes OrderFolder, which also fills
                // MiscFolder and ImageFolder.
                dpofFolder.OrderFolder = await FileHelper.DirectoryCreateAsync(orderFolderPath);
            }
            catch (Exception e)
            {
                // Only the message is carried over here; the inner exception is not attached.
                throw new Exception(e.Message);
            }

            try
            {
                // Subfolders are built from the computed orderFolderPath, not from the value
                // returned above.
                await FileHelper.DirectoryCreateAsync(Path.Combine(orderFolderPath, MiscFolder));
                if (!string.IsNullOrWhiteSpace(imageFolder))
                {
                    await FileHelper.DirectoryCreateAsync(Path.Combine(orderFolderPath, imageFolder));
                }
            }
            catch (Exception e)
            {
                throw new Exception("Cannot create folder", e);
            }

            return dpofFolder;
        }
    }
}

/*
 * Reads a hot-folder size order file and queues it as a print order. GetHotFolderSizeOrder loads
 * the minilab's delete mode and sort mode from the data store and parses the working file with a
 * reader built from that sort mode. GetPrintOrder converts the result, which is then added,
 * together with the minilab input, to the shared job collection.
 */
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using IfCommonData.TextClasses;
using ImageFlowData66.Data;
using ImageFlowExpress6.JobCollectionData;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows;
using TextFileReader;

namespace ImageFlowExpress6.ProcessJobs
{
    class ProcessHotFolderSize
    {
        public ProcessHotFolderSize()
        {
        }
        public async Task GetHotFolderSizeOrder(MinilabInput minilabInput)
        {
            IImageflowData data = new DataV66();
            // The delete mode is stored on the input before it is handed to the job collection.
            // Failures while loading the delete or sort mode happen outside the try, so they reach
            // the caller.
            minilabInput.FileDeleteMode = data.GetInputDelete(minilabInput.MinilabId);
            HotfolderSort sort = await data.GetHotFolderSizeSortMode(minilabInput.MinilabId);
            HotFolderSizeReader orderReader = new HotFolderSizeReader(sort, Log.Logger);
            // A failure while reading the file or adding the order is logged and shown in a
            // message box, and is not rethrown.
            try
            {
                HotFolderSizeOrder hotFolderSizeOrder = orderReader.GetOrder(minilabInput.WorkingFilename);
                JobData.JobDataInstance.Add2JobCollection(minilabInput, GetPrintOrder(hotFolderSizeOrder));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{message}", "Cannot get work file");
                MessageBox.Show(ex.Message, "Cannot get work file");
            }
        }

        private PrintOrder GetPrintOrder(HotFolderSizeOrder hotFolderSizeOrder)
        {
            PrintOrder printOrder = new PrintOrder(hotFolderSizeOrder.OrderNumber);
            int lineNumber = 0;
            foreach (var printPanel in hotFolderSizeOrder.Prints)
            {
                // The pre-increment numbers the lines from 1, so three panels become jobs 1, 2 and
                // 3.
                printOrder.PrintJobs.Add(new PrintJob(++lineNumber, printPanel.WorkingFileName, printPanel.Quantity, printPanel.WidthIn, printPanel.LengthIn));
            }

            return printOrder;
        }
    }
}

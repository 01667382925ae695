/*
 * Adds an index print to a print order: IndexPrint renders and saves the index image, and a new
 * print job for that file is placed at the start or end of the order's job list.
 */
using OMInterfaces.Interfaces;
using IfCommonData.PrintOrders;
using System.Windows;
using PrinterHelper;

namespace ImageFlowExpress6.PrintJobs
{
    static class OrderPrint
    {
        public static void GetIndexPrint(OrderIndexEnum orderIndexEnum, 
            PrintOrder printOrder, double widthIn, double lenIn, string? preset = null)
        {
            if (orderIndexEnum == OrderIndexEnum.No_index)
            {
                return;
            }

            // WPF sizes are in device-independent units of 1/96 inch, so a 4 by 6 inch index
            // becomes 384 by 576.
            var size = new Size(widthIn * 96, lenIn * 96);
            // Copies are counted before the index job is added, so the index itself is not
            // included.
            int qty = printOrder.PrintJobs.Sum(p => p.Quantity);

            string idFile = new IndexPrint().SaveIdPrint(size, printOrder.OrderNumber, string.Empty, printOrder.CustomerName,
                printOrder.Printsize, qty);

            PrintJob idJob = GetIdJob(idFile);
            idJob.WidthIn = widthIn;
            idJob.LengthIn = lenIn;

            switch (orderIndexEnum)
            {
                case OrderIndexEnum.Begin:
                {
                    if (preset == null)
                    {
                        // Without a preset the index takes the channel of the job it sits next to;
                        // First throws when the order has no jobs.
                        idJob.Channel = printOrder.PrintJobs.First().Channel;
                    }
                    else
                        idJob.Channel = preset;

                    printOrder.PrintJobs.Insert(0, idJob);

                    break;
                }
                case OrderIndexEnum.End:
                {
                    if (preset == null)
                    {
                        idJob.Channel = printOrder.PrintJobs.Last().Channel;
                    }
                    else
                        idJob.Channel = preset;

                    printOrder.PrintJobs.Add(idJob);
                    break;
                }
            }
        }

        static PrintJob GetIdJob(string idFile)
        {
            return new PrintJob(1, idFile, 1) { DestFilename = string.Empty };
        }
    }
}

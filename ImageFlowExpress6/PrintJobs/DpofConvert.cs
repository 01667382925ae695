/*
 * Converts an internal print order into a DPOF print order. Each print job becomes a DPOF job that
 * carries its image file, quantity, two backprint lines and adjust values. Media width and height
 * are taken from the first job. The result gets a new Guid and the Conventional order index.
 */
using DpofOutput.Dpof;
using ImageFlowExpress6.JobCollectionData;
using IfCommonData.PrintOrders;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ImageFlowExpress6.PrintJobs
{
    public static class DpofConvert
    {
        public static DpofOutput.Dpof.DpofPrintOrder GetDpofPrintOrder(IfCommonData.PrintOrders.PrintOrder printOrder)
        {
            IList<DpofPrintJob> dpofPrintJobs = new List<DpofPrintJob>();
            foreach (IfCommonData.PrintOrders.PrintJob printJob in printOrder.PrintJobs)
            {
                DpofPrintJob dpofPrintJob = new DpofPrintJob(printJob.ImageFilename, printJob.Quantity, printJob.BackprintLine1, printJob.BackprintLine2, printJob.AdjustValues);
                dpofPrintJobs.Add(dpofPrintJob);
            }

            double mediaHeight = 0;
            // Media size comes from the first job only, so an order with no jobs makes First()
            // throw. A null length or width leaves that dimension at 0.
            if (printOrder.PrintJobs.First().LengthIn is double iHeight)
            {
                mediaHeight = iHeight;
            }

            double mediaWidth = 0;
            if (printOrder.PrintJobs.First().WidthIn is double iWidth)
            {
                mediaWidth = iWidth;
            }

            // The channel is checked only after all jobs have been converted. A null or empty
            // channel stops the conversion with an exception.
            if (string.IsNullOrEmpty(printOrder.Channel))
            {
                throw new NullReferenceException("Missing channel");
            }

            return new DpofOutput.Dpof.DpofPrintOrder(Guid.NewGuid(), dpofPrintJobs, mediaWidth, mediaHeight,
                                           printOrder.OrderNumber, printOrder.Channel, OMInterfaces.Interfaces.OrderIndexEnum.Conventional);
        }
    }
}

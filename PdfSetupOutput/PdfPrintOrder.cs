/*
 * Plain data for a print order: an order number, a schema version, and a list of jobs, each naming
 * an image file, a quantity, and sizes in inches.
 */
using Patagames.Pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using static PdfSetupOutput.PdfPrintOrder;
#pragma warning disable CA1416 // Validate platform compatibility

namespace PdfSetupOutput;

public class PdfPrintOrder
{
    public string OrderNumber;
    /// <summary>
    /// The Schema Version
    /// </summary>
    public int Version;
    public IList<PdfPrintJob> PdfPrintJobs;
}

public class PdfPrintJob
{
    public string ImageFilename { get; set; }
    public int Quantity { get; set; }
    public double WidthIn { get; set; }
    public double LengthIn { get; set; }
    /// <summary>
    /// Border width, in inches like the other sizes.
    /// </summary>
    public double BorderIn { get; set; }
}

/*
 * Event data carrying a progress count and a totals value.
 */
using System;

namespace PdfSetupOutput;

public class ProgressEventArgs : EventArgs
{
    public int count;
    public int totals;
}

/*
 * Holds a rendered GDI+ Bitmap together with its dimensions.
 */
using System.Drawing;

namespace PdfSetupOutput;

class PdfResult
{
    public Bitmap Image;
    public System.Drawing.SizeF Dimensions;
}

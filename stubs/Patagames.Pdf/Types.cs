// Stand-in for the PDF SDK (Patagames.Pdf.*): the value types and enums PdfSetupOutput uses.
namespace Patagames.Pdf.Net;

/// <summary>
/// A rectangle in PDF points, origin bottom-left.
/// </summary>
public struct FS_RECTF
{
    public float left;
    public float top;
    public float right;
    public float bottom;

    public FS_RECTF(float left, float top, float right, float bottom)
    {
        this.left = left;
        this.top = top;
        this.right = right;
        this.bottom = bottom;
    }

    public float Width => right - left;
    public float Height => top - bottom;
}

public struct FS_POINTF
{
    public float X { get; set; }
    public float Y { get; set; }

    public FS_POINTF(float x, float y)
    {
        X = x;
        Y = y;
    }
}

/// <summary>
/// The PDF transformation matrix [a b c d e f]: x' = a·x + c·y + e, y' = b·x + d·y + f.
/// </summary>
public struct FS_MATRIX
{
    public float a, b, c, d, e, f;

    public FS_MATRIX(float a, float b, float c, float d, float e, float f)
    {
        this.a = a;
        this.b = b;
        this.c = c;
        this.d = d;
        this.e = e;
        this.f = f;
    }
}

public struct FS_COLOR
{
    public int A, R, G, B;

    public FS_COLOR(int a, int r, int g, int b)
    {
        A = a;
        R = r;
        G = g;
        B = b;
    }

    public static FS_COLOR Black => new(255, 0, 0, 0);
}

public struct FS_PATHPOINTF
{
    public float X;
    public float Y;
    public PathPointFlags Flags;

    public FS_PATHPOINTF(float x, float y, PathPointFlags flags)
    {
        X = x;
        Y = y;
        Flags = flags;
    }
}

public enum PathPointFlags
{
    Move,
    Line,
}

public enum FillModes
{
    Winding,
}

public enum PageRotate
{
    Normal,
}

public enum RenderFlags
{
    None,
}

public enum SaveFlags
{
    /// <summary>
    /// The whole file is written anew.
    /// </summary>
    NoIncremental,
}

public enum FontCharSet
{
    Default,
}

/// <summary>
/// Pixel layouts. Gray is 1 bit per pixel and FXDIB_8bppRgb 8 bits, both with a palette. Alpha is a
/// flag: BGR | Alpha is a layout of its own, not BGRA.
/// </summary>
public enum BitmapFormats
{
    Gray = 1,
    FXDIB_8bppRgb = 2,
    BGR = 3,
    BGRx = 4,
    BGRA = 5,
    CMYK = 6,
    Alpha = 0x100,
}

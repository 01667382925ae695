/*
 * Integer X and Y coordinate pair laid out sequentially for interop marshaling.
 */
using System.Runtime.InteropServices;

namespace ImageFlowExpress6;
[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct POINT
{
    public int X;
    public int Y;
    public POINT(int x, int y)
    {
        X = x;
        Y = y;
    }
}

/*
 * Declares user32 calls that read and set a window's placement (position, size and show state)
 * through a WINDOWPLACEMENT structure.
 */
using System.Runtime.InteropServices;
using ImageAdjust;

namespace ImageFlowExpress6;

static class NativeMethods
{
    [DllImport("user32.dll")]
    internal static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

    [DllImport("user32.dll")]
    internal static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
}

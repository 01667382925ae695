/*
 * Declares the Win32 window-placement structure and the user32 calls that read a window's
 * position, size and show state and restore them.
 */
using System;
using System.Runtime.InteropServices;

namespace ImageAdjust
{
    [Serializable]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Byte size of the structure, which Win32 expects filled in before either call.
        /// </summary>
        public int length;

        public int flags;

        public int showCmd;

        public POINT minPosition;

        public POINT maxPosition;

        public RECT normalPosition;
    }

    internal static class NativeMethods
    {
        #region External method definitions

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        internal static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        #endregion

    }
}

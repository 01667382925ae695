/*
 * Saves and restores a window's position and show state as an XML string by serializing the Win32
 * WINDOWPLACEMENT structure. GetPlacement reads the placement through NativeMethods and serializes
 * it with one shared XmlSerializer. SetPlacement deserializes such a string, normalizes some
 * fields and applies it. The Window extension overloads get the native handle through
 * WindowInteropHelper and pass it on.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Serialization;

namespace ImageAdjust;

[Serializable]
public struct RECT
{
    public int Left, Top, Right, Bottom;

    public RECT(int left, int top, int right, int bottom)
    {
        Left = left; Top = top; Right = right; Bottom = bottom;
    }
}

[Serializable]
public struct POINT
{
    public int X, Y;

    public POINT(int x, int y)
    {
        X = x; Y = y;
    }
}

public static class WindowPlacement
{
    /// <summary>
    /// UTF-8 both encodes incoming XML for deserializing and decodes the serialized bytes, matching
    /// the writer's Encoding.UTF8.
    /// </summary>
    private static readonly Encoding encoding = new UTF8Encoding();
    private static readonly XmlSerializer serializer = new(typeof(WINDOWPLACEMENT));
    private const int SW_SHOWNORMAL = 1;
    private const int SW_SHOWMINIMIZED = 2;

    public static void SetPlacement(IntPtr windowHandle, string placementXml)
    {
        // Null or empty input leaves the window where it is.
        if (string.IsNullOrEmpty(placementXml))
        {
            return;
        }

        byte[] xmlBytes = encoding.GetBytes(placementXml);

        try
        {
            WINDOWPLACEMENT placement;
            using (MemoryStream memoryStream = new(xmlBytes))
            {
                placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
            }

            // The struct size is recomputed here rather than taken from the XML, and flags are
            // cleared before the placement is applied.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            // A window saved while minimized is restored in its normal state rather than reopened
            // minimized.
            placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED 
                ? SW_SHOWNORMAL : placement.showCmd);
            NativeMethods.SetWindowPlacement(windowHandle, ref placement);
        }
        catch (InvalidOperationException)
        {
            // Parsing placement XML failed. Fail silently.
        }
    }

    public static string GetPlacement(IntPtr windowHandle)
    {
        NativeMethods.GetWindowPlacement(windowHandle, out WINDOWPLACEMENT placement);
        MemoryStream memoryStream = null;
        try
        {
            memoryStream = new MemoryStream();
            using (XmlTextWriter xmlTextWriter = new(memoryStream, Encoding.UTF8))
            {
                serializer.Serialize(xmlTextWriter, placement);
                byte[] xmlBytes = memoryStream.ToArray();
                return encoding.GetString(xmlBytes);
            }
        }
        finally
        {
            memoryStream?.Dispose();
        }
    }

    public static void SetPlacement(this Window window, string placementXml)
    {
        SetPlacement(new WindowInteropHelper(window).Handle, placementXml);
    }

    public static string GetPlacement(this Window window)
    {
        return GetPlacement(new WindowInteropHelper(window).Handle);
    }
}

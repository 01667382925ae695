/*
 * Creates a new, empty working folder under the system temp path and returns its full path, or
 * null with the error message when the temp path cannot be read.
 */
using System;
using System.IO;

namespace PrinterHelper;

public class TempFolder
{
    private const string Tempfolder = "IPSTEMP";

    public static string? GetTempFolder(out string? msg)
    {
        string tempPath;
        try
        {
            tempPath = Path.GetTempPath();
        }
        catch (Exception e)
        {
            msg = e.Message;
            return null;
        }

        // The folder is named by day, 12-hour hour, minutes, seconds and up to three fraction
        // digits with trailing zeros dropped, under an IPSTEMP folder.
        DirectoryInfo dir = 
            new DirectoryInfo(Path.Combine(new DirectoryInfo(tempPath).FullName, Tempfolder,
                    DateTime.Now.ToString("ddhhmmssFFF")));
        // An existing folder of the same name is removed with its contents first, so the caller
        // gets an empty folder.
        if (dir.Exists)
        {
            dir.Delete(true);
        }

        dir.Create();
        msg = null;
        return dir.FullName;
    }
}

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ImageInterfaces.IccProfiles;

public static class DllSupport
{
    #region DLL使用

    /// <summary>
    /// Retrieves the fully qualified path of the directory used
    /// by the Image Color Management (ICM) system on the specified computer.
    /// </summary>
    /// <param name="pMachineName">The name of the computer for which
    ///     to get the ICM directory. To specify the local computer,
    ///     set this parameter to <see langword="null"/>.</param>
    /// <param name="pBuffer">The buffer that receives the directory path.</param>
    /// <param name="pdwSize">The size, in bytes, of the buffer that file
    /// name is copied into.</param>
    /// <returns><see langword="true"/>(1) if the function succeeds;
    /// <see langword="false"/>(0) otherwise.</returns>
    [DllImport("mscms.dll"
        , EntryPoint = "GetColorDirectory"
        , SetLastError = true)]
    private static extern bool
        GetColorDirectory(
            string? pMachineName,
            StringBuilder pBuffer,
            ref uint pdwSize);

    /// <summary>
    /// Retrieves the fully qualified path of the directory used
    /// by the Image Color Management (ICM) system on the local computer.
    /// </summary>
    /// <returns>The fully qualified ICM directory path or <see langword="null"/> if not available.
    /// </returns>
    public static string? GetColorDirectory()
    {
        // The buffer holds 128 characters and size is passed as 128; a longer directory path makes
        // the call fail and the method return null rather than retry with a larger buffer.
        StringBuilder dir = new("", 128);
        uint size = 128;
        // A false return covers any failure of the native call, including a too-small buffer; no
        // error code is read.
        if (GetColorDirectory(null, dir, ref size)) // null -> local computer
        {
            return dir.ToString();
        }

        return null;
    }
    #endregion DLL

    /// <summary>
    /// Checks the color directory to see if the
    /// "AdobeRGB1998.icc" profile file exists.
    /// </summary>
    /// <returns><see langword="true"/> if the path exists; otherwise, <see langword="false"/>.
    /// </returns>
    public static bool IsAdobeRGB()
    {
        // Any exception from the native call or the file check is treated as the profile being
        // absent.
        try
        {
            string? directory = GetColorDirectory();
            if (directory is null)
            {
                return false;
            }

            // Only the exact file name AdobeRGB1998.icc in the colour directory counts; other
            // Adobe RGB profiles are not detected.
            if (File.Exists(Path.Combine(directory, "AdobeRGB1998.icc")))
            {
                return true;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

using System;
using System.IO;

namespace ImageInterfaces.IccProfiles;

public class ProfileSettings
{
    private bool _addProfile;

    /// <summary>
    /// Gets or sets a value indicating whether an embeded profile is needed for image save or Winprint.
    /// If <see langword="true"/>, and there is no embedded profile included, then 
    /// it will be added or Winprint will include it.
    /// </summary>
    /// <value>Default value is <see langword="false"/>.</value>
    public bool AddProfile
    {
        get
        {
            // When no profile option is in effect this reports true regardless of the stored flag,
            // so the setter's value only matters for the other options.
            if (UseIccProfile == ProfileOption.None)
            {
                return true; // for Winprint to know if it needs processing
            }

            return _addProfile;
        }

        set
        {
            _addProfile = value;
        }
    }

    private ProfileOption _useIccProfile = ProfileOption.None;

    /// <summary>
    /// Gets or sets a value that indicates whether the save image or
    /// Winprint will add an embedded profile.
    /// </summary>
    /// <value>One of the <see cref="ProfileOption"/> values.</value>
    public ProfileOption UseIccProfile
    {
        get
        {
            // A File option with an empty or nonexistent path is reported as None, so every reader
            // of UseIccProfile, including AddProfile and IsSet, sees None instead.
            if (_useIccProfile == ProfileOption.File)
            {
                if (string.IsNullOrWhiteSpace(IccProfileUri))
                {
                    return ProfileOption.None;
                }

                if (!File.Exists(IccProfileUri))
                {
                    return ProfileOption.None;
                }
            }

            return _useIccProfile;
        }

        set
        {
            _useIccProfile = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether an embedded profile
    /// is to be applied on WinPrint or SaveImage.
    /// </summary>
    public bool IsSet
    {
        get
        {
            if (UseIccProfile == ProfileOption.None)
            {
                return false;
            }

            // The null check here is already covered by the File fallback in UseIccProfile, so
            // reaching this branch with File needs a path that exists.
            if (UseIccProfile == ProfileOption.File && IccProfileUri == null)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Returns the path of the Adobe profile in the system color folder.
    /// </summary>
    /// <returns>A string Uri to the Adobe profile if it exists, or
    /// <see langword="null"/> otherwise.</returns>
    public static string? GetAdobe()
    {
        // This builds the colour folder path from the System folder rather than asking the colour
        // system, so it can differ from AdobeRGBUri if the colour directory is elsewhere.
        string system = Environment.GetFolderPath(Environment.SpecialFolder.System);
        string file = Path.Combine(system, "spool", "drivers", "color", "AdobeRGB1998.icc");
        return File.Exists(file) ? file : null;
    }

    /// <summary>
    /// Gets the <see cref="Uri"/> for the AdobeRGB1998.icc profile
    /// in the color directory, or <see langword="null"/> if it does not exist.
    /// </summary>
    public string? AdobeRGBUri
    {
        get
        {
            // Each read calls into the native colour system and checks the disk; the result is not
            // cached.
            string? directory =
                DllSupport.GetColorDirectory();
            if (directory is null)
            {
                return null;
            }

            string file = Path.Combine(directory, "AdobeRGB1998.icc");
            if (File.Exists(file))
            {
                return file;
            }

            return null;
        }
    }

    /// <summary>
    /// Only consulted when UseIccProfile is File; a missing file makes the option fall back to
    /// None.
    /// </summary>
    public string? IccProfileUri;
}

public enum ProfileOption { None = 0, sRgb = 1, AdobeRgb = 2, File = 3 }

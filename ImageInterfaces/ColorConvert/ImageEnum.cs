namespace ImageInterfaces.ColorConvert;

/// <summary>
/// Defines image load process results.
/// </summary>
public enum ImageEnum
{
    /// <summary>
    /// OK is the default value zero, so an uninitialised result reads as success.
    /// </summary>
    OK,
    NonImage,
    PdfImage,
    Instant,
    CorruptProfile,
    Error,
    Missing,
    IoError,
    Ignore,
    Cancelled
}

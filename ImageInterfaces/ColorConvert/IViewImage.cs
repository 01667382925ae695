using System.Threading;
using System.Windows.Media.Imaging;

namespace ImageInterfaces.ColorConvert;

/// <summary>
/// Defines method for obtaining a form of a bitmap image representing an image file.
/// The bitmap requested can have various forms and uses.
/// </summary>
public interface IViewImage
{
    /// <summary>
    /// Loads a BitmapImage from the given file name.
    /// </summary>
    /// <param name="filenamefull">The full file name.</param>
    /// <param name="decodeSize">Decode image to this size, if it is not null.</param>
    /// <param name="token">Cancellation token.</param>
    /// <param name="error">Image load error, if any.</param>
    /// <returns>A <see cref="BitmapImage"/> if the operation 
    /// is successful, or <see langword="null"/> otherwise.</returns>
    BitmapImage GetViewImage(string filenamefull, int? decodeSize, CancellationToken token, out ImageEnum error);

    /// <summary>
    /// Loads a <see cref="BitmapSource"/> of the requested file
    /// quickly without the possibility of rendering large or slow files.
    /// </summary>
    /// <param name="name">The file name.</param>
    /// <returns>The loaded <see cref="BitmapSource"/>.</returns>
    BitmapSource GetViewImageInstant(string name);
}

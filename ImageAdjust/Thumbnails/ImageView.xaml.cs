/*
 * Window that shows one image file as a 200-pixel-wide preview beside its current file name and an
 * original name passed in. On load, the bitmap is decoded through ImageWriter.GetBitmap using
 * whatever rotation was set through ImageRotation. The rotate button then turns the shown bitmap
 * in 90-degree steps and keeps the degree count in step with it, wrapping at 360.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ImageAdjust.Thumbnails;

public partial class ImageView
{
    private readonly string _fileName;
    private string _originalFileName;
    private BitmapSource? _image;
    private int _rotation;
    private Rotation _imageRotation;
    public ImageView(string fileName, string originalFilename)
    {
        InitializeComponent();
        _fileName = fileName;
        _originalFileName = originalFilename;
    }

    private void ImageView_OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // ImageRotation must be set before the window loads to affect this decode; a failed
            // decode comes back as a null result, leaving MyImage without a source.
            _image = ImageWriter.GetBitmap(_fileName, ImageRotation, out string? _, 200);
            MyImage.Source = _image;
        }
        catch (Exception)
        {
            _ = MessageBox.Show("Could not load image");
        }

        TextBlockCurrent.Text = Path.GetFileName(_fileName);
        TextBlockOriginal.Text = _originalFileName;
    }

    public Rotation ImageRotation
    {
        get
        {
            // Any value other than 90, 180 or 270 maps to Rotate0, so a count of 0 and one that
            // has wrapped both read as unrotated.
            return _rotation switch
            {
                90 => Rotation.Rotate90,
                180 => Rotation.Rotate180,
                270 => Rotation.Rotate270,
                _ => Rotation.Rotate0,
            };
        }

        set
        {
            _rotation = value switch
            {
                Rotation.Rotate90 => 90,
                Rotation.Rotate180 => 180,
                Rotation.Rotate270 => 270,
                _ => 0,
            };
            _imageRotation = value;
        }
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ButtonRotate_OnClick(object sender, RoutedEventArgs e)
    {
        // Each click turns the currently shown bitmap a further 90 degrees; with no bitmap loaded
        // there is nothing to turn.
        if (_image == null)
            return;
        _image = ImageWriter.GetTransformedBitmap(_image, 90).Clone();
        _rotation += 90;
        // Wraps after four clicks: 270 + 90 = 360 becomes 0, keeping the count within the four
        // cases ImageRotation maps.
        if (_rotation == 360)
        {
            _rotation = 0;
        }
        MyImage.Source = _image;
    }
}

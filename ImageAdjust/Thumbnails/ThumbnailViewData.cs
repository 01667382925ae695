/*
 * Holds the bindable state of one thumbnail: file, rotation, quantity, checked flag, print job and
 * adjustment values. The unmodified image is read lazily from FileName and ImageRotation. A
 * writable copy of it is made on demand for colour adjustment. Changing either input drops both
 * cached bitmaps, so the next ImageSource read reloads them. Changes to the checked flag also go
 * out through thumbnailEvent so an owning control can react.
 */
namespace ImageAdjust.Thumbnails;

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using ColorAdjustment;
using ImageInterfaces;

public partial class ThumbnailViewData : ObservableObject
{
    #region Initialization

    private string _fileName;
    private int _quantity;

    #region Observable Generator Properties

    /// <summary>
    /// The toolkit generates public ToolTip, ErrorMessage, ControlOrder and QuantityVisible
    /// properties with change notification from these fields.
    /// </summary>
    [ObservableProperty]
    private string _toolTip;
    [ObservableProperty]
    private string _errorMessage;
    [ObservableProperty]
    private int _controlOrder;
    [ObservableProperty]
    private Visibility _quantityVisible;
    #endregion

    private object _printJob;
    private Rotation _imageRotation;
    private WriteableBitmap _writeableImage;
    private bool _isChecked = true;
    const string format = "{0:+##;-##;0}";

    #endregion

    #region Events
    public enum EventType
    {
        Check
    }

    public class ThumbnailEventArgs : EventArgs
    {
        public EventType EventType;
        public bool Value;

    }

    public delegate void ThumbnailEvent(object sender, ThumbnailEventArgs thumbnailEventArgs);

    /// <summary>
    /// Raised after IsChecked changes, once PropertyChanged has gone out.
    /// </summary>
    public event ThumbnailEvent thumbnailEvent;

    private void OnThumbnailEvent(ThumbnailEventArgs thumbnaileventargs)
    {
        thumbnailEvent?.Invoke(this, thumbnaileventargs);
    }
    #endregion

    #region Cache bitmaps

    // This is to force it to read the file again otherwise we have logic based on 
    // something changing and not happening to regenerate ImageSource
    public BitmapSource ImageSource
    {
        // Returns null until FileName is set. The WriteableImage getter builds its bitmap on
        // demand, so this yields the writable copy whenever the original decodes, and the original
        // (possibly null) otherwise.
        get
        {
            if (FileName == null)
            {
                return null;
            }
            if (WriteableImage != null)
                return WriteableImage;
            return OriginalBitmapImage;
        }
    }

    private BitmapImage _originalBitmapImage;

    public BitmapImage OriginalBitmapImage
    {
        get
        {
            // Read on first access and kept until FileName or ImageRotation changes; any load
            // message goes to ErrorMessage.
            if (_originalBitmapImage == null)
            {
                var bmpInd = ImageWriter.GetBitmap(FileName, ImageRotation, out var msg, 200);
                ErrorMessage = msg;
                _originalBitmapImage = bmpInd;
            }
            return _originalBitmapImage;
        }
    }

    public WriteableBitmap WriteableImage
    {
        get
        {
            // Created from the original on first read, so FileName must be set beforehand. A file
            // that can't be decoded gives no bitmap.
            _writeableImage ??= OriginalBitmapImage == null ? null : new WriteableBitmap(OriginalBitmapImage);
            return _writeableImage;
        }
        set
        {
            // Assigning the instance already held raises no notification; Refresh can be used to
            // re-announce ImageSource.
            if (Equals(value, _writeableImage))
                return;
            _writeableImage = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ImageSource));
        }
    }

    public void Refresh()
    {
        OnPropertyChanged(nameof(ImageSource));
    }

    #endregion

    #region Properties

    public string FileName
    {
        get => _fileName;
        set
        {
            // Clearing both caches makes the next ImageSource read reload from the new file;
            // ToolTip shows the full path.
            if (value == _fileName)
                return;
            _fileName = value;
            _originalBitmapImage = null;
            _writeableImage = null;

            ToolTip = _fileName;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ImageSource));
            OnPropertyChanged(nameof(ToolTip));
        }
    }

    public DateTime? FileDateTime { get; set; }

    public Rotation ImageRotation
    {
        get => _imageRotation;
        set
        {
            if (value == _imageRotation)
                return;
            _imageRotation = value;
            _originalBitmapImage = null;
            _writeableImage = null;
            OnPropertyChanged(nameof(ImageSource));
        }
    }


    public object PrintJob
    {
        get => _printJob;
        set
        {
            // Reference comparison, since both sides are typed object.
            if (value == _printJob)
                return;
            _printJob = value;
            OnPropertyChanged();
        }
    }

    public int Quantity
    {
        get => _quantity;
        set
        {
            if (value == _quantity)
                return;
            // Values outside 0..999 are dropped without error, so 1000 leaves the old quantity.
            // PropertyChanged is still raised, so bindings re-read the kept value.
            if (value > -1 && value < 1000)
                _quantity = value;
            OnPropertyChanged();
        }
    }

    public int Height => 180;

    public int Width => 150;

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            if (value == _isChecked)
                return;
            _isChecked = value;
            OnPropertyChanged();
            OnThumbnailEvent(new ThumbnailEventArgs{ EventType = EventType.Check, Value = value});
        }
    }

    public Brush ImageBorder => Brushes.Ivory;

    #endregion

    #region AdjustValues
    /// <summary>
    /// Generates AdjustValues, which the owning control keeps in step with its own copy.
    /// </summary>
    [ObservableProperty] private AdjustValuesEventArgs _adjustValues;

    #endregion
}

/// <summary>
/// Binding converter that shows only the file name part of a path, so C:\photos\a.jpg gives a.jpg,
/// and a non-string value comes out as null. ConvertBack throws, so it suits one-way bindings only.
/// </summary>
public class FilenameConvertor : System.Windows.Data.IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null)
            return null;
        return System.IO.Path.GetFileName(value as string);
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotImplementedException();
    }
}

/*
 * A thumbnail control that takes its file, print job, quantity and colour settings in the
 * constructor but only pushes them into its XAML-declared view data when Loaded fires. It then
 * applies the stored colour adjustment by recomputing the writable bitmap from the original. It
 * re-applies the adjustment whenever the adjust popup or a caller sends new values. Clicks are
 * reported through imageClicked and check changes through Changed. Dragging one thumbnail onto
 * another swaps their ControlOrder values.
 */
namespace ImageAdjust.Thumbnails;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ColorAdjustment;
using ImageInterfaces;

/// <summary>
/// Interaction logic for UserControlThumbnail.xaml
/// </summary>
public partial class UserControlThumbnail : UserControl
{
    /// <summary>
    /// Taken from the resource named ThumbnailData that InitializeComponent creates; most members
    /// below read through it.
    /// </summary>
    private ThumbnailViewData _thumbnailViewData;
    private readonly string _fileName;
    private readonly object _printJob;
    private readonly bool _showQuantity;
    private readonly int _qty;
    private int _controlOrder;

    #region Constructor

    public UserControlThumbnail(string filename, object printJob, int qty, AdjustValuesEventArgs adjustValues)
    {
        InitializeComponent();

        _thumbnailViewData = Resources["ThumbnailData"] as ThumbnailViewData;
        AdjustValues = adjustValues;
        _printJob = printJob;
        _fileName = filename;
        _qty = qty;
        _showQuantity = true;
    }

    #endregion



    #region public properties

    //This is needed because sometimes the control order is set before the ThumbnailViewData is created
    private int ControlOrder
    {
        get
        {
            if (_thumbnailViewData != null)
                return _thumbnailViewData.ControlOrder;
            return _controlOrder;
        }
        // The field is written too, and Loaded copies it into the view data.
        set
        {
            if (_thumbnailViewData != null)
                _thumbnailViewData.ControlOrder = value;
            _controlOrder = value;
        }
    }

    #endregion

    #region Event Handlers

    private void Image1_OnImageFailed(object sender, ExceptionRoutedEventArgs e)
    {

    }

    private void Image1_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Reads Filename and PrintJob back from the view data, so they are only filled once Loaded
        // has run.
        OnImageClicked(new ClickEventArgs { Filename = Filename, PrintJob = PrintJob });
    }

    private void Image1_OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    private void AdjustPopUp_adjustColor(object sender, AdjustPopUp.AdjustPopupEventArgs eventArgs)
    {
        // Adjust rebuilds the writable bitmap from the unmodified original using the popup's
        // values. Writing it back lets the view data announce a new ImageSource if the instance
        // changed.
        var tempWritableBmp = _thumbnailViewData.WriteableImage;
        ColorAdjust.Adjust(ref tempWritableBmp, _thumbnailViewData.OriginalBitmapImage, eventArgs.AdjustArgs);
        _thumbnailViewData.WriteableImage = tempWritableBmp;
        AdjustValues = eventArgs.AdjustArgs;
    }

    public void AdjustColor(AdjustValuesEventArgs eventArgs)
    {
        var tempWritableBmp = _thumbnailViewData.WriteableImage;
        ColorAdjust.Adjust(ref tempWritableBmp, _thumbnailViewData.OriginalBitmapImage, eventArgs);
        _thumbnailViewData.WriteableImage = tempWritableBmp;
        // Stores the result of Copy() here, whereas the popup handler above stores the popup's own
        // object.
        AdjustValues = eventArgs.Copy();
    }

    public AdjustValuesEventArgs AdjustValues
    {
        get => _adjustValues;
        private set
        {
            _adjustValues = value;
            if (_thumbnailViewData != null)
                _thumbnailViewData.AdjustValues = _adjustValues;
        }
    }

    private AdjustValuesEventArgs _adjustValues = new AdjustValuesEventArgs(3);

    /// <summary>
    /// FileName must be set before AdjustColor runs, because the writable bitmap is built from the
    /// image that FileName loads. Quantity goes through the view data's range check, so a
    /// constructor value outside 0..999 leaves it at 0.
    /// </summary>
    private void UserControlThumbnail_OnLoaded(object sender, RoutedEventArgs e)
    {
        _thumbnailViewData.thumbnailEvent += ThumbnailViewDataThumbnailViewEvent;
        _thumbnailViewData.ControlOrder = _controlOrder;
        if (_showQuantity)
        {
            _thumbnailViewData.QuantityVisible = Visibility.Visible;
        }
        else
        {
            _thumbnailViewData.QuantityVisible = Visibility.Hidden;
        }

        _thumbnailViewData.Quantity = _qty;
        _thumbnailViewData.FileName = _fileName;
        _thumbnailViewData.PrintJob = _printJob;
        AdjustColor(AdjustValues);
    }

    private void ThumbnailViewDataThumbnailViewEvent(object sender, ThumbnailViewData.ThumbnailEventArgs thumbnailEventArgs)
    {
        if (thumbnailEventArgs.EventType == ThumbnailViewData.EventType.Check)
        {
            // The view data has already stored the new value before raising the event, so this
            // assignment finds it equal and returns without raising Changed.
            IsChecked = thumbnailEventArgs.Value;
        }
    }

    private ThumbnailViewData ViewData => _thumbnailViewData;

    public string Filename => ViewData.FileName;

    public object PrintJob => ViewData.PrintJob;

    public DateTime? FileDateTime => ViewData.FileDateTime;

    public Rotation ImageRotation => _thumbnailViewData.ImageRotation;

    public int Quantity
    {
        get => ViewData.Quantity;
        set => ViewData.Quantity = value;
    }

    public bool IsChecked
    {
        get
        {
            // Before any view data exists the thumbnail counts as checked, matching the view
            // data's own default.
            if (_thumbnailViewData == null)
                return true;
            return _thumbnailViewData.IsChecked;
        }

        set
        {
            if ((_thumbnailViewData.IsChecked == value))
                return;
            // Changed fires before the view data is updated. The view data then raises
            // thumbnailEvent, whose handler finds the values equal and stops.
            OnChanged(value);
            _thumbnailViewData.IsChecked = value;
        }
    }

    public delegate void ImageClicked(object sender, ClickEventArgs eventArgs);

    public event ImageClicked imageClicked;

    public delegate void SettingChanged(object sender, bool isChecked);

    public event SettingChanged Changed;

    protected virtual void OnChanged(bool isChecked)
    {
        Changed?.Invoke(this, isChecked);
    }

    #endregion

    #region DragDrop
    private void UserControlThumbnail_OnMouseMove(object sender, MouseEventArgs e)
    {
        // Starts a move drag carrying the control itself, which OnDrop reads back by type.
        if (sender is UserControlThumbnail ctrl && e.LeftButton == MouseButtonState.Pressed)
            DragDrop.DoDragDrop(ctrl, ctrl, DragDropEffects.Move);
    }
    private void UserControlThumbnail_OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
    }

    private void UserControlThumbnail_OnDragEnter(object sender, DragEventArgs e)
    {

    }

    private void UserControlThumbnail_OnDragLeave(object sender, DragEventArgs e)
    {
    }

    private void UserControlThumbnail_OnDragOver(object sender, DragEventArgs e)
    {
    }

    private void UserControlThumbnail_OnDrop(object sender, DragEventArgs e)
    {
        if (sender is UserControlThumbnail ctrl)
        {
            // Retrieve the dragged item
            if (e.Data.GetData(typeof(UserControlThumbnail)) is UserControlThumbnail dropCtrl)
            {
                // Perform swap operation
                var tempItem = ControlOrder;

                // Suppose the drop lands on this control (order 2) and the dragged one has order
                // 5: this one takes 5 and the dragged one takes 2. Equal orders leave both
                // untouched.
                if (ctrl.ControlOrder != dropCtrl.ControlOrder)
                {
                    ctrl.ControlOrder = dropCtrl.ControlOrder;
                    dropCtrl.ControlOrder = tempItem;
                }
            }
        }
    }

    #endregion


    /// <summary>
    /// The toggle handlers raise Changed directly, in addition to the IsChecked setter.
    /// </summary>
    private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
    {
        OnChanged(true);
    }

    private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
    {
        OnChanged(false);
    }

    public class ClickEventArgs : EventArgs
    {
        public string Filename;
        public object PrintJob;
    }

    /// <summary>
    /// Raises the ImageClicked event
    /// </summary>
    /// <param name="eventargs">the args to pass for the event</param>
    protected virtual void OnImageClicked(ClickEventArgs eventargs)
    {
        imageClicked?.Invoke(this, eventargs);
    }

}

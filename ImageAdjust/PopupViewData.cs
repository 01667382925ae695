/*
 * Holds bindable state for a popup view: an image, the enabled state of back and forward
 * navigation, a paste indicator, and an optional message whose presence drives the Warning
 * visibility through change notification.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;

namespace ImageAdjust;

public partial class PopupViewData : ObservableObject
{
    [ObservableProperty]
    internal static Visibility _isPasteData = Visibility.Hidden;

    [ObservableProperty]
    private bool _backEnabled = true;

    [ObservableProperty]
    private bool _forwardEnabled = true;

    [ObservableProperty]
    private System.Windows.Media.Imaging.BitmapSource? _image;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Warning))]
    private string? _message;

    /// <summary>
    /// Collapsed for a null or empty message and Visible otherwise; it is refreshed because Message
    /// changes also notify Warning.
    /// </summary>
    public Visibility Warning =>
        string.IsNullOrEmpty(_message) == true ? Visibility.Collapsed : Visibility.Visible;

    public string PasteTooltip =>
        "This indicates that you have clipboard correction data to paste.";
}

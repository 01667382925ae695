/*
 * Hosts the PDF settings user control and the value converters its XAML bindings use. UCPdf
 * exposes the FolderCommand and PdfData dependency properties for a parent to set or bind.
 * RadioCheckConverter links one bound value to a group of radio buttons, each of which carries its
 * own value as the converter parameter. Bool2VisibilityConverter shows or collapses an element
 * from a boolean.
 */
using CommunityToolkit.Mvvm.Input;
using Settings = IfCommonData.Pdf.PdfCommonSettings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using IfCommonData.Enums;
using IfCommonData.Pdf;
using PdfClasses;
using Image = System.Windows.Controls.Image;
using PdfDocument = Patagames.Pdf.Net.PdfDocument;
using PdfPage = Patagames.Pdf.Net.PdfPage;

namespace PdfSetupOutput;

/// <summary>
/// UCPdf.xaml の相互作用ロジック
/// </summary>
public partial class UCPdf : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Registered under the name FolderCommand, which is what bindings use.
    /// </summary>
    public static readonly DependencyProperty FolderCommandProperty =
        DependencyProperty.Register("FolderCommand", typeof(RelayCommand), typeof(UCPdf), new PropertyMetadata(null));

    /// <summary>
    /// The PdfData property is registered under the name PdfData with a null default, so the
    /// control has no settings until a parent supplies them.
    /// </summary>
    public static readonly DependencyProperty PdfDataProperty =
        DependencyProperty.Register("PdfData", typeof(PdfViewData), typeof(UCPdf), new PropertyMetadata(null));

    public RelayCommand FolderCommand
    {
        get => (RelayCommand)GetValue(FolderCommandProperty);
        set => SetValue(FolderCommandProperty, value);
    }

    public PdfViewData PdfData
    {
        get => (PdfViewData)GetValue(PdfDataProperty);
        set => SetValue(PdfDataProperty, value);
    }

    public UCPdf()
    {
        // Loads the XAML-defined layout, which has to happen before any named element exists.
        InitializeComponent();
    }
}

public class RadioCheckConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A radio button is checked when the bound value equals the value that button carries as
        // its parameter.
        return value.Equals(parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Only a button becoming checked writes its parameter back. Unchecking returns DoNothing,
        // so the button that was just cleared does not overwrite the new value.
        if (!value.Equals(true))
        {
            return Binding.DoNothing;
        }
        else
        {
            return parameter;
        }
    }
}

public class Bool2VisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A null value collapses the element; otherwise the value must be a bool.
        if (value == null) return Visibility.Collapsed;
        var b = (bool)value;
        // 表示
        if (b) return Visibility.Visible;
        // 非表示
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Conversion works one way only, so a two-way binding through this converter throws.
        throw new NotSupportedException();
    }
}

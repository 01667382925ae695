/*
 * Converts a nullable PrinterState into a background brush for WPF bindings. The checks run in a
 * fixed priority order and the first match wins, so a state with both PAUSED and IDLE set shows
 * Yellow. A null value gives a light grey (230, 230, 230). ConvertBack throws, so the converter
 * only works one way.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ServiceReferences;

namespace ImageFlowExpress6.Converters;

public class PrinterStatusConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var state = (PrinterState?) value;
        if (!state.HasValue )
        {
            return new SolidColorBrush(Color.FromRgb(230, 230, 230));
        }
        // Door open is tested by equality, not HasFlag, so door open combined with any other flag
        // falls through to the later checks.
        if (state == PrinterState.PRINTER_STATUS_DOOR_OPEN)//Cover/door open
        {
            return Brushes.Pink;
        }

        if (state.Value.HasFlag(PrinterState.PRINTER_STATUS_OFFLINE))
        {
            return Brushes.LightPink;
        }

        if (state.Value.HasFlag(PrinterState.PRINTER_STATUS_PAUSED))
        {
            return Brushes.Yellow;
        }

        if (state.Value.HasFlag(PrinterState.PRINTER_STATUS_WARMING_UP))
        {
            return Brushes.LightBlue;
        }

        if (state.Value.HasFlag(PrinterState.PRINTER_STATUS_PROCESSING))
        {
            return Brushes.Yellow;
        }

        if (state.Value.HasFlag(PrinterState.PRINTER_STATUS_DATA_REMAINING))
        {
            return Brushes.Yellow;
        }

        if (state.Value.HasFlag(PrinterState.PRINTER_STATUS_BUSY))
        {
            return Brushes.Yellow;
        }

        if (state.Value.HasFlag(PrinterState.PRINTER_STATUS_IDLE))
        {
            return Brushes.LightGreen;
        }
        // Reached when none of the tested flags is set, for example a state of 0.
        return Brushes.LightGray;

    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

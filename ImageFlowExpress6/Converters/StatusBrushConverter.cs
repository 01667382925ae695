/*
 * Maps a job status to a background brush for WPF bindings. Several statuses share one colour, and
 * conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using IfCommonData.Enums;

namespace ImageFlowExpress6.Converters
{
    public class StatusBrushConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gets the same pink as the error statuses.
            if (value == null)
                return Brushes.LightPink;
            // The unboxing cast expects a JobStatus. A value of an unrelated type, such as a
            // string, throws here instead of falling to the default.
            switch ((JobStatus)value)
            {
                case JobStatus.Loading: return Brushes.LightGray;
                // These three cases share one brush through fall-through, as do the error,
                // completed and deleted groups below.
                case JobStatus.LoadingWaiting:
                case JobStatus.Waiting:
                case JobStatus.Preparing: return Brushes.LemonChiffon;
                case JobStatus.Cancelling: return Brushes.LightGoldenrodYellow;
                case JobStatus.Cancelled: return Brushes.Yellow;
                case JobStatus.Map: return Brushes.LightYellow;
                case JobStatus.Error:
                case JobStatus.OrderError: return Brushes.LightPink;
                case JobStatus.Reviewing: return Brushes.Lavender;
                case JobStatus.Paused: return Brushes.Khaki;
                case JobStatus.Skipped:
                case JobStatus.Transferred:
                case JobStatus.Deleted: return Brushes.LightGreen;
                case JobStatus.Printing: return Brushes.LightBlue;
                case JobStatus.Event: return Brushes.LemonChiffon;
                case JobStatus.WaitPrinter: return Brushes.LightBlue;
                case JobStatus.MissingLookup: return Brushes.LightYellow;
                // Any status not listed here, including values added to the enum later, gets no
                // visible background.
                default: return Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter cannot map a brush back to a status, so any binding that uses it must
            // be one-way.
            throw new NotSupportedException();
        }
    }
}

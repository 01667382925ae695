/*
 * Turns a job status into the label shown in the user interface, and returns "??" when the value
 * is null or not recognised. As with the brush converter, only display conversion is supported,
 * and the two switches are kept separately, so a new status needs a case in each.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using IfCommonData.Enums;

namespace ImageFlowExpress6.Converters
{
    public class StatusTextConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any unlisted status both show "??", so the user cannot tell them apart.
            if (value == null)
                return "??";
            // The cast assumes a boxed JobStatus; another boxed type, such as a string, throws
            // instead of returning "??".
            switch ((JobStatus) value)
            {
                case JobStatus.Loading:
                    return "Loading";
                case JobStatus.Cancelled:
                    return "Cancelled";
                case JobStatus.Event:
                    return "Event";
                case JobStatus.Error:
                    return "Error";
                case JobStatus.Preparing:
                    return "Preparing";
                case JobStatus.Reviewing:
                    return "Reviewing";
                case JobStatus.Transferred:
                    return "Transferred";
                case JobStatus.Printing:
                    return "Printing";
                case JobStatus.Waiting:
                    // This is the only label with a trailing ellipsis.
                    return "Waiting...";
                case JobStatus.Paused:
                    return "Paused";
                case JobStatus.Cancelling:
                    return "Cancelling";
                case JobStatus.WaitPrinter:
                    return "Waiting for a printer";
                case JobStatus.MissingLookup:
                    return "Missing lookup";
                case JobStatus.LoadingWaiting:
                    return "Loading Waiting";
                case JobStatus.OrderError:
                    return "Order error";
                case JobStatus.Skipped:
                    return "Skipped";
                case JobStatus.Deleted:
                    // Deleted is shown as "Transferred/deleted" rather than just "Deleted", so it
                    // reads like Transferred, which shares its green brush.
                    return "Transferred/deleted";
                default:
                    return "??";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text cannot be mapped back to a status, so bindings must be one-way.
            throw new NotSupportedException();
        }
    }
}

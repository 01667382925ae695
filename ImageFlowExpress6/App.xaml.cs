/*
 * Enforces a single running instance with a named mutex, sets up Serilog logging to the debug
 * output and a daily rolling file, and hooks unhandled exceptions. The exception handler logs the
 * failure, sends an error record to the error-reporting API in the background, and shows a message
 * box.
 */
using System.Windows;
using Serilog;
using Serilog.Core;
using System.CodeDom.Compiler;
using ErrorReporter;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ImageFlowExpress6;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App
{
    /// <summary>
    /// Kept in a static field so the mutex stays referenced, and owned, while the app runs.
    /// </summary>
    private static Mutex _mutex;

    protected override void OnStartup(StartupEventArgs e)
    {


        AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
        // Requests initial ownership; createdNew is false when another process already holds a
        // mutex with this name.
        _mutex = new Mutex(true, "ImageflowExpress6", out bool createdNew);

        if (!createdNew)
        {
            MessageBox.Show("Imageflow express is already running", "Check", MessageBoxButton.OK, MessageBoxImage.Information);
            Application.Current.Shutdown();
            
        }

        try
        {
            // Files roll daily, each capped at 1 GiB (1,073,741,824 bytes), with at most 31 kept;
            // any failure while building the logger is swallowed.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug()
                     .WriteTo.Debug(outputTemplate:
                         "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                     .WriteTo.File(@"logs\imageflow.log",
                         outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                         rollingInterval: RollingInterval.Day,
                         fileSizeLimitBytes: 1_073_741_824, retainedFileCountLimit: 31)
                     .CreateLogger();
        }
        catch (Exception )
        {
        }

        base.OnStartup(e);
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        var build = new System.Text.StringBuilder();
        build.Append("An error has occurred.");
        if (e.IsTerminating)
            build.Append(" This app will quit");
        // ExceptionObject is typed as object, so only Exception instances are logged and reported.
        if (e.ExceptionObject is Exception ex)
        {
            Log.Logger.Error(ex, "Fatal {exception}",e.ExceptionObject.ToString());
            build.AppendLine(ex.Message);

            ImageFlowError error = new ImageFlowError()
            {
                DateTime = DateTime.Now,
                Id = Guid.NewGuid(),
                Error = ex.ToString(),
                ErrorType = "Fatal"
            };
            var errors = new Errors();
            // The report runs on the thread pool and is not awaited, so the message box below does
            // not wait for it.
            Task.Run(async () => await errors.RegisterErrorApi(error, 5));
        }
        MessageBox.Show(build.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }
}

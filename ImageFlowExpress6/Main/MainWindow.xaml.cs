/*
 * Hosts the main job window and runs the application's startup and shutdown sequence around it.
 * The constructor applies any pending settings upgrade, records the window's dispatcher and job
 * grid in static fields, and takes the shared JobsViewData from the window resources. When the
 * window loads, it reports configuration and data-upgrade problems, checks registration, restores
 * temporary orders, loads inputs and outputs, starts the gRPC order service, and finally starts
 * watching. On closing, it warns about jobs still printing, then cancels work, deletes hotfolder
 * temp folders, saves settings and stops the service. Registration results arrive through a static
 * handler that writes settings and can shut the application down.
 */
using QueueMonitor;
using GrpcServerLibrary;
using ErrorReporter;
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using IfCommonData.Upgrade;
using ImageFlowData66.Data;
using ImageFlowExpress6.Main.ViewModel;
using ImageAdjust;
using ImageFlowExpress6.PrintJobs;
using ImageFlowExpress6.Properties;
using ImageFlowExpress6.Status;
using CommunityToolkit.Mvvm.Input;
using UserReg;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Upgrade;

namespace ImageFlowExpress6.Main
{
    using Settings = ImageFlowExpress6.Properties.Settings;

    /// <summary>
    /// main display
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created only when the order service starts with a status object; it receives the
        /// service's printer, ink, paper, maintenance and PC-setting events.
        /// </summary>
        private StatusHandler? statusHandler = null;
        private readonly JobsViewData _jobsViewData;

        /// <summary>
        /// Set in the constructor so static code, such as the registration handler, can marshal
        /// work onto the UI thread; it must be assigned before any such callback runs.
        /// </summary>
        public static System.Windows.Threading.Dispatcher ThisDispatcher = null!;
        public static System.Windows.Controls.DataGrid ThisDataGrid = null!;
        public ICommand CloseCommand { get; set; }
        /// <summary>
        /// Static so the static registration handler can clear it; Window_Closing reads it to
        /// decide whether to skip the exit prompts.
        /// </summary>
        private static bool _isRegistered ;
        /// <summary>
        /// Stays null unless the settings upgrade throws; a non-empty value makes
        /// Window_LoadedAsync show a configuration warning.
        /// </summary>
        private readonly string _configMessage;

        public MainWindow()
        {
            

            InitializeComponent();

            try
            {
                // A failure here is recorded in _configMessage rather than thrown, so the window
                // still opens and reports the problem once loaded.
                UpdateSettings();
            }
            catch (Exception)
            {
                // Appending to the null field gives just this text, because string concatenation
                // treats null as empty.
                _configMessage += " Cannot upgrade settings";
            }
            CloseCommand = new RelayCommand(OnClose, CanClose);

            ThisDataGrid = DataGridJobs;

            ThisDispatcher = Dispatcher;

            // The resource must be a JobsViewData declared in the window's resources; otherwise
            // the field is null and Window_LoadedAsync fails on its first line.
            _jobsViewData = this.Resources["JobsViewData"] as JobsViewData;

            Log.Information("Main {BusinessLayerEvent}", "Started");
            string logFolderPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ImageFlowExpress");
            // Sets the value that |DataDirectory| in connection strings resolves to, pointing at
            // the shared ImageFlowExpress folder; CreateDirectory does nothing if the folder
            // exists.
            AppDomain.CurrentDomain.SetData("DataDirectory", logFolderPath);
            Directory.CreateDirectory(logFolderPath);
        }

        /// <summary>
        /// Update user settings if needed
        /// </summary>
        private static void UpdateSettings()
        {
            // Upgrade copies values saved by an earlier version of the settings; clearing and
            // saving the flag means later starts skip this step.
            if (Settings.Default.UpdateSettings)
            {
                // upgrade to update settings as needed
                Settings.Default.Upgrade();
                Settings.Default.UpdateSettings = false;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Restore location of window
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            try
            {
                // Empty on first run, in which case the window keeps its default position; any
                // error while restoring is ignored so a bad stored value cannot stop the window
                // from opening.
                String placement = Settings.Default.MainWindowPlacement;
                if (!string.IsNullOrEmpty(placement))
                {
                    WindowPlacement.SetPlacement(this, placement);
                }
            }
            catch (Exception)
            {

            }

        }

        private async void Window_LoadedAsync(object sender, RoutedEventArgs e)
        {
            _jobsViewData.Logger = Log.Logger;
            // Watching stays disabled during the startup steps below and is only allowed again on
            // the last line of this method.
            _jobsViewData.CanWatch = false;
            _jobsViewData.ParentDispatcher = Dispatcher;

            //check for config error
            if (!string.IsNullOrEmpty(_configMessage))
            {
                await Dispatcher.InvokeAsync(() =>
                {
                    Log.Error("{error}", _configMessage ?? "");
                    MessageBox.Show(this, _configMessage ?? "",
                            "Configuration Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                });
            }

            //setup error reporting
            ApiData.Url = Settings.Default.ApiUrl;
            UserId.UserName =  Settings.Default.UserName;
            UserId.Version = AppVersion.Version.GetVersion;

            //check for updates
            var cu = new CheckUpgrade(Log.Logger);
            // Starts empty so that, if CheckIfUpgrade throws, the single-item check below sees a
            // count of zero and shows nothing.
            IList<UpgradeReport> report = new List<UpgradeReport>();
            try
            {
                report = await cu.CheckIfUpgrade();
                // All returns true for an empty report, so an empty report raises no error.
                if (!report.All(p => p.Success))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (UpgradeReport ur in report.Where(p => !p.Success))
                    {
                        sb.AppendLine(ur.Item);
                    }
                    Log.Error("{error}", "There were errors encountered while updating some data");
                    MessageBox.Show($"There were errors encountered while updating some data:{Environment.NewLine}" +
                       $" {sb}{Environment.NewLine} Restore from a backup or re-enter settings",
                            "Data error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "{error}", "There was an error encountered while checking data. Restore from a backup or re-enter settings");
                MessageBox.Show("There was an error encountered while checking data. Restore from a backup or re-enter settings",
                    "Data error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // One report item is treated as an informational message; if that item also failed,
            // its text appears in both the error and this message.
            if (report.Count == 1)
            {
                string message = report.First().Item;
                if (!string.IsNullOrWhiteSpace(message))
                {
                    Log.Information("{message}", message);
                    MessageBox.Show(message, "Information",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }

            }


            //check registration
            _isRegistered = Registration.Registration.CheckRegistration();


            // This tests the stored setting, not the value just returned by CheckRegistration;
            // Close raises Window_Closing, where an unregistered state skips the exit prompts.
            if (!Settings.Default.IsRegistered)
            {
                Log.Warning("{warning}", "Exit: Not registered");
                Close();
            }


            //get jobs from file system
            if (_jobsViewData.AnyTempOrders())
            {
                _jobsViewData.GetTempOrders();
            }

            // The result is not used here; the call is awaited before inputs and outputs are
            // loaded.
            await Datafiles.DataFileHelper.CheckFreeSpace();

            //clean up logs
            _jobsViewData.StatusMessage = "Clearing logs";
            {
                Cursor = Cursors.Wait;
                _jobsViewData.StatusMessage = "";
                Cursor = Cursors.Arrow;
            }

           // Remains false if loading throws, so in that case both the database warning and the
           // first-time setup message appear.
           bool any = false;
            try
            {
                any = await MinilabsData.LoadInputsOutputs(false);
            }
            catch (Exception ex)
            {
                Log.Error("{message} {error}", "Database error: Inputs and Outputs", ex.Message);
                MessageBox.Show($"Settings need to be added: Inputs and Outputs", "Settings", MessageBoxButton.OK,
               MessageBoxImage.Warning);
            }
            
            if (!any)
            {
                MessageBox.Show($"Settings need to be added." + Environment.NewLine +
                                "Click settings and add source and target devices.", "First time set up",
                    MessageBoxButton.OK, MessageBoxImage.Information);

            }

            //start service
            await StartService();
            // If reading the saved LastRun throws, MinValue makes CheckRegistration treat the
            // check as overdue.
            DateTime lastRun;
            //get registration info form install
            try
            {
                lastRun = Settings.Default.LastRun;
            }
            catch (Exception)
            {
                lastRun = DateTime.MinValue;
            }


            // Runs on a thread pool thread, so the regAlert handler may run off the UI thread;
            // this is why it shuts down through ThisDispatcher.
            await Task.Run(async () =>
            {
                await CheckRegistration(lastRun).ConfigureAwait(false);
            });
         
            // Watching can only start when at least one source and one target exist; otherwise the
            // AutoStart preference is overridden to false for this run.
            if (MinilabOutputData.TargetOutputs.Count == 0 || MinilabOutputData.SourceMinilabs.Count == 0)
            {
                _jobsViewData.IsWatching = false;
            }
            else
            {
                // AutoStart is written back from IsWatching in CloseAll, so the watching state
                // carries over to the next start.
                _jobsViewData.IsWatching = Settings.Default.AutoStart;
            }
            _jobsViewData.Watch();
            _jobsViewData.StartWatch();

            //refresh the job list
            _jobsViewData.Refresh();

            if (Settings.Default.Hide)
            {
                // With the Hide setting the window starts minimized, but it stays visible, so
                // closing still goes through the prompts.
                WindowState = WindowState.Minimized;
            }
            _jobsViewData.CanWatch = true;
        }

        /// <summary>
        /// Start service to watch for submitted orders
        /// </summary>
        /// <returns></returns>
        private async Task StartService()
        {

            // Without any order controller the gRPC service is not started and statusHandler stays
            // null.
            if (!MinilabsData.AnyOrderControllers())
            {
                Log.Warning("{warning}", "Did not start service");
                return;
            }

            (bool, GrpcServiceStatus?) result = await QueueManager.QueueManagerInstance.StartService();
            if (result.Item2 != null)
            {
                Log.Information("{message}", "Started service");
                statusHandler = new StatusHandler();
                result.Item2.PcSettingReceived += statusHandler.StatusService_PcSettingReceived;
                result.Item2.InkStatusReceived += statusHandler.ServiceManageInstance_InkStatusUpdate;
                result.Item2.MaintStatusReceived += statusHandler.ServiceManageInstance_MaintStatusUpdate;
                result.Item2.PaperStatusReceived += statusHandler.ServiceManageInstance_PaperStatusUpdate;
                result.Item2.PrinterSettingsReceived += statusHandler.ServiceManageInstance_SettingsUpdate;
                result.Item2.PrinterStatusReceived += statusHandler.ServiceManageInstance_StatusUpdate;
                result.Item2.RequestPcSettingReceived += statusHandler.StatusService_RequestPcSettingReceived;
            }
            if (!result.Item1)
            {
                Log.Error("{error}", "Could not start watch service");
                MessageBox.Show("Could not start watch service", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private async Task CheckRegistration(DateTime lastRun)
        {

            // Compares dates only: if lastRun fell on day 10, the limit is day 13, so online
            // activation runs from day 14 onward; a MinValue lastRun always triggers it.
            if (DateTime.Now.Date > lastRun.Date.AddDays(3))
            {
                RegistrationCheck check = new();
                check.regAlert += RegistrationCheck_regAlert;
                // The result arrives through regAlert, which saves settings on success or shuts
                // the application down on failure.
                await check.ActivateRegistration(Settings.Default.UserName, Settings.Default.Key, Settings.Default.Install, false);


            }

        }

        /// <summary>
        /// Static because it touches only settings, the static _isRegistered flag and the static
        /// dispatcher.
        /// </summary>
        private static void RegistrationCheck_regAlert(object? sender, UserReg.RegResult regResult)
        {

            if (regResult.Success)
            {
                // Only overwritten when the service returns a different install id.
                if (Settings.Default.Install != regResult.InstallGuid)
                {
                    Settings.Default.Install = regResult.InstallGuid;
                }
                if (regResult.ExpiryDate.HasValue)
                {
                    // The expiry date becomes midnight of that day; no expiry date is stored as
                    // DateTime.MinValue.
                    Settings.Default.ExpiryDate = regResult.ExpiryDate.Value.ToDateTime(TimeOnly.MinValue);
                }
                else
                {
                    Settings.Default.ExpiryDate = DateTime.MinValue;
                }

                Settings.Default.UserName = regResult.UserName;
                Settings.Default.Key = regResult.Key;
                // Stamping LastRun here means CheckRegistration skips online activation for the
                // next three days.
                Settings.Default.LastRun = DateTime.Now;
                Settings.Default.Save();

            }
            else
            {
                Log.Error("{error}", "Activation has failed " + regResult.Message + " application will close.");
                MessageBox.Show($"Activation has failed{Environment.NewLine} {regResult.Message}{Environment.NewLine}" +
                    $" application will close.", "Installs", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Clearing and saving the key means the next start will not reuse the failed key.
                Settings.Default.Key = null;
                Settings.Default.Save();
                _isRegistered = false;
                
                // Invoke runs Shutdown on the UI thread, because this handler may be raised from
                // the background task started in Window_LoadedAsync.
                ThisDispatcher.Invoke(() =>
                {
                    App.Current.Shutdown();
                });

            }
        }

        /// <summary>
        /// Close window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Window_Closing(object? sender, CancelEventArgs e)
        {
            // Only this window type as sender is handled; any other sender returns with e.Cancel
            // unchanged.
            if (sender is not MainWindow mw)
            {
                return;
            }
            
            //just hide on shut down
            if (!mw.IsVisible)
            {
                // An invisible window closes with no prompt and without CloseAll, so no
                // cancellation, settings save or service stop happens here.
                e.Cancel = false;
                return;
            }
            // When registration has been marked as failed, the window closes without prompts or
            // cleanup.
            if (!_isRegistered)
            {
                e.Cancel = false;
                return;
            }

            try
            {
                // Target enabled states are saved before any question is asked; a failure is
                // ignored so closing can continue.
                await SaveTargetIsEnabled();
            }
            catch (Exception)
            {

               
            }

           

            // Only waiting jobs in the Printing or Identified state count as in progress.
            List<PrintingJob> orders = JobsInProgress();
            if (orders.Count > 0)
            {


                // No is the default button, so pressing Enter keeps the application running.
                MessageBoxResult response = MessageBox.Show("Orders are printing, Do you want to exit without cancelling(Yes), not exit (No) cancel them (Cancel)?", "Closing",
                                          MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                                          MessageBoxResult.No);
                if (response == MessageBoxResult.Cancel)
                {
                    // Set before the first await, while the window still reads it.
                    e.Cancel = true;
                    // Printing is stopped before each job is cancelled in turn; cancelled jobs are
                    // removed only after every cancellation has finished.
                    Printing.IsRunning = false;
                    foreach (var job in orders)
                    {
                        await _jobsViewData.Cancel(job);
                    }
                    _jobsViewData.RemoveCancelled();
                }
                // Yes closes without cancelling the jobs individually; CloseAll still calls the
                // bulk Cancel.
                if (response == MessageBoxResult.Yes)
                {
                    Printing.IsRunning = false;
                    await CloseAll();
                }
                else
                {
                    // Reached for both No and Cancel: printing is marked running again and the
                    // close is refused.
                    Printing.IsRunning = true;
                    e.Cancel = true;
                }
            }
            else
            {
                if (!Settings.Default.IsRegistered)
                {
                    MessageBox.Show("This app is not registered and will close", "Registration", MessageBoxButton.OK, MessageBoxImage.Information);
                    await CloseAll();
                }
                else
                {
                    // With no jobs in progress, a registered user still has to confirm; No is the
                    // default.
                    if (MessageBox.Show("Are you sure you want to quit?", "Closing",
                   MessageBoxButton.YesNo, MessageBoxImage.Question,
                   MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        await CloseAll();
                    }
                    else
                    {
                        Printing.IsRunning = true;
                        e.Cancel = true;
                    }
                }


            }

        }

        /// <summary>
        /// Stores each target's enabled flag by its minilab name, one awaited call per target in
        /// list order; an empty list writes nothing.
        /// </summary>
        private static async Task SaveTargetIsEnabled()
        {
            IImageflowData data = new DataV66();
            foreach (var ta in MinilabOutputData.TargetOutputs)
            {
                await data.SetIsEnabledAsync(ta.MinilabName, ta.IsEnabled);
            }
        }

        /// <summary>
        /// Cancel all printing
        /// </summary>
        private async Task CloseAll()
        {

            // Disables input to the window while shutdown is in progress.
            IsEnabled = false;

            try
            {
                // Errors from cancelling or resetting jobs are ignored so that disposal, folder
                // cleanup and stopping the service still happen.
                _jobsViewData.Cancel();
                _jobsViewData.ResetWaitingJobs();
            }
            catch (Exception)
            {

            }

            _jobsViewData.Dispose();

            foreach (var sm in MinilabOutputData.SourceMinilabs)
            {
                if (sm.Folder != null)
                {
                    // Sources without a folder are skipped.
                    RenameHelper.DeleteHotfolderTempFolder(sm.Folder);
                }
            }

            //save state
            Settings.Default.AutoStart = _jobsViewData.IsWatching;
            // Save writes every pending setting, including the placement that OnClose stores
            // without saving.
            Settings.Default.Save();
            //stop any processing
            Log.Information("{message}", "Stopping service");
            Log.Information("Main {BusinessLayerEvent}", "Exit");

            //stop service and watchers
            await QueueManager.QueueManagerInstance.StopService();

        }

        /// <summary>
        /// can close
        /// </summary>
        /// <returns></returns>
        private static bool CanClose()
        {
            // Always true, so CloseCommand is always enabled.
            return true;
        }

        /// <summary>
        /// Close window
        /// </summary>
        private void OnClose()
        {
            try
            {
                // The placement is recorded before Close so that the save in CloseAll can persist
                // it; any error just leaves the old value.
                String placement = WindowPlacement.GetPlacement(this);
                Settings.Default.MainWindowPlacement = placement;
            }
            catch
            {
            }
            Close();
        }

        /// <summary>
        /// Does nothing when the total count is null or zero; otherwise it lists each target's
        /// count, for example "A= 12" and "B= 0", then asks with Yes as the default.
        /// </summary>
        public static async Task ClearPrintCounts()
        {
            //ask for clearing of print counts
            IImageflowData data = new DataV66();
            int? cnt = data.GetTotalPrintCount();

            if (cnt != null && cnt > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (MinilabOutput to in MinilabOutputData.TargetOutputs)
                {
                    sb.AppendLine($"{to.MinilabName}= {to.Prints}");
                }

                if (MessageBox.Show(sb.ToString() + "Clear print counts?", "Clear counts",
                 MessageBoxButton.YesNo, MessageBoxImage.Question,
                 MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    foreach (MinilabOutput targetMinilab in MinilabOutputData.TargetOutputs)
                    {
                        // Each target is reset in the database and in memory, so the displayed
                        // counts match without a reload.
                        await data.ChangePrintCountAsync(targetMinilab.MinilabName, 0);
                        targetMinilab.Prints = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the user answers Yes, which the message says will clear the log
        /// data; No is the default, and clearing is left to the caller.
        /// </summary>
        private bool ShowLogs(IList<string> logs)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"The log indicates that these jobs were partially printed.");

            sb.AppendLine("If you re-submit these jobs some images will be skipped:");
            sb.AppendLine();
            foreach (var s in logs)
            {
                sb.AppendLine(" " + s);
            }
            sb.AppendLine();
            sb.AppendLine("Clicking Yes will clear the log data, click No will leave the log data");

            if (MessageBox.Show(sb.ToString(), "Partial print", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the shared waiting-job list from JobCollectionData, not from _jobsViewData.
        /// </summary>
        private List<PrintingJob> JobsInProgress()
        {
            return JobCollectionData.JobData.GetWaitingJobs()
                  .Where(p => p.JobStatusSetting == JobStatus.Printing || p.JobStatusSetting == JobStatus.Identified).ToList();
        }
    }
}

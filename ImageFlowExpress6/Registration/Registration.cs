/*
 * Manages the program's registration state, which is kept in the user settings. CheckRegistration
 * verifies the stored user name and key and records the first-run time once. For the Demo user it
 * allows use for 30 days after that time. Otherwise it clears IsRegistered and opens the
 * registration window through Register. The window reports back through RegisteredChanged, whose
 * handler writes the outcome to the settings and saves them. RegisterError sends exception details
 * to an error-reporting service.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ErrorReporter;
using UserReg;
namespace ImageFlowExpress6.Registration
{
    public static class Registration
    {
        /// <summary>
        /// Checks if the program is registered, prompts with registration window if it isn't
        /// </summary>
        public static bool CheckRegistration()
        {
            string userId = ImageFlowExpress6.Properties.Settings.Default.UserName;
            string key = ImageFlowExpress6.Properties.Settings.Default.Key;
            if (!string.IsNullOrEmpty(userId) && RUser.User.VerifyIflowUser(userId, key))
            {
                // A FirstRun of 0 is treated as not yet set. The value is stored with ToBinary so
                // that FromBinary can rebuild the demo start time below.
                if (ImageFlowExpress6.Properties.Settings.Default.FirstRun == 0)
                {
                    ImageFlowExpress6.Properties.Settings.Default.FirstRun = DateTime.Now.ToBinary();
                    ImageFlowExpress6.Properties.Settings.Default.Save();
                }
                if (userId.Trim() == "Demo")
                {
                    DateTime firstRun = DateTime.FromBinary(ImageFlowExpress6.Properties.Settings.Default.FirstRun);
                    // Example: with a first run at day 0, the demo is allowed until day 30 at the
                    // same time of day. From then on this check fails and control falls through to
                    // the unregistered path.
                    if (DateTime.Now < firstRun.AddDays(30))
                    {
                        MessageBox.Show("This is a demo, limited time version", "Registration", MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        // These two values are set here without calling Save.
                        ImageFlowExpress6.Properties.Settings.Default.IsRegistered = true;
                        ImageFlowExpress6.Properties.Settings.Default.ExpiryDate = firstRun.AddDays(30);
                        return true;
                    }
                }
                else
                {
                    ImageFlowExpress6.Properties.Settings.Default.IsRegistered = true;
                    return true;
                }
            }

            // Reached when the user name is empty, when verification fails, or when the demo
            // period has ended.
            ImageFlowExpress6.Properties.Settings.Default.IsRegistered = false;
            MessageBox.Show("This application is not registered and will not print orders.\r\nEnter Registration code.", "Registration required", MessageBoxButton.OK, MessageBoxImage.Information);
            Register();
            return true;
        }

        public static void Register()
        {
            bool isDemo = false;
            // The demo flag is computed only for a non-blank name, so Trim is never called on
            // null.
            if (!string.IsNullOrWhiteSpace(ImageFlowExpress6.Properties.Settings.Default.UserName))
            {
                isDemo = ImageFlowExpress6.Properties.Settings.Default.UserName.Trim() == "Demo";
            }
            WindowRegister wr = new WindowRegister(ImageFlowExpress6.Properties.Settings.Default.UserName, ImageFlowExpress6.Properties.Settings.Default.Key, ImageFlowExpress6.Properties.Settings.Default.Install, ImageFlowExpress6.Properties.Settings.Default.IsRegistered, ImageFlowExpress6.Properties.Settings.Default.ExpiryDate, isDemo);
            // ShowDialog blocks until the window closes, so all settings changes from the handler
            // happen during the call. The subscription is removed afterwards.
            wr.RegisteredChanged += Wr_RegisteredChanged;
            wr.ShowDialog();
            wr.RegisteredChanged -= Wr_RegisteredChanged;
        }

        private static void Wr_RegisteredChanged(object? sender, RegResult e)
        {
            // Activate stores the returned user name and key even when activation fails, but
            // replaces the install Guid only on success. NoDemoClick clears registration and the
            // install Guid. Any other action changes nothing.
            switch (e.Action)
            {
                case RegisterAction.Activate:
                    ImageFlowExpress6.Properties.Settings.Default.IsRegistered = e.Success;
                    ImageFlowExpress6.Properties.Settings.Default.UserName = e.UserName;
                    ImageFlowExpress6.Properties.Settings.Default.Key = e.Key;
                    if (e.Success)
                    {
                        ImageFlowExpress6.Properties.Settings.Default.Install = e.InstallGuid;
                    }
                    else
                    {
                        MessageBox.Show(e.Message, "Result", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    // A DateOnly expiry becomes midnight of that day. A missing expiry becomes
                    // DateTime.MinValue.
                    if (e.ExpiryDate != null)
                    {
                        Properties.Settings.Default.ExpiryDate = ((DateOnly)e.ExpiryDate).ToDateTime(TimeOnly.MinValue);
                    }
                    else
                    {
                        Properties.Settings.Default.ExpiryDate = DateTime.MinValue;
                    }
                    Properties.Settings.Default.Save();
                    break;
                case RegisterAction.NoDemoClick:
                    ImageFlowExpress6.Properties.Settings.Default.IsRegistered = false;
                    ImageFlowExpress6.Properties.Settings.Default.Install = Guid.Empty;
                    ImageFlowExpress6.Properties.Settings.Default.Save();
                    break;
                default:
                    break;
            }
        }

        public static async Task<bool> RegisterError(string eventType, Exception e)
        {
            // Builds an error record stamped in UTC, using the install Guid as the lab id and the
            // stored user name, with lab name and version left empty. It allows up to 5 attempts
            // in RegisterErrorApi and returns that call's result.
            Errors errors = new Errors();
            ImageFlowError error = new ImageFlowError();
            error.DateTime = DateTime.UtcNow;
            error.Error = e.ToString();
            error.ErrorType = eventType;
            error.LabId = ImageFlowExpress6.Properties.Settings.Default.Install;
            error.LabName = "";
            error.Version = "";
            error.UserId = ImageFlowExpress6.Properties.Settings.Default.UserName;
            int attempts = 5;
            bool result = await errors.RegisterErrorApi(error, attempts);
            return result;
        }
    }
}

/*
 * View model for the registration dialog: it holds the entered user name and key, the registered
 * flag and expiry date, and exposes Save and Close commands. Save runs RegisterImageflow, which
 * checks the key locally with RUser.User.VerifyIflowUser and, if that passes, asks
 * RegistrationCheck to activate online. Activation results arrive through regAlert, which updates
 * IsRegistered and ExpiryDate and re-raises them as RegisteredChanged. Both commands' CanExecute
 * checks read the private isBusy flag, and Close raises CloseEvent so the hosting window can close
 * itself.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace UserReg
{
    partial class RegisterViewData:ObservableObject
    {
        /// <summary>
        /// Backing field for isBusy; it is written only through that property's setter, so every
        /// change re-queries both commands.
        /// </summary>
        bool _isBusy;
        const string unactivatedPrompt = "This application is NOT activated";
        const string activatedPrompt = "This application is activated";

        /// <summary>
        /// A change to IsRegistered also raises PropertyChanged for RegisterPrompt, because the
        /// prompt text is derived from it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(RegisterPrompt))]
        bool _isRegistered;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(RegisterPrompt))]
        DateOnly? _expiryDate;

        /// <summary>
        /// Changes to UserName or Key re-query SaveCommand, so Save becomes enabled once both are
        /// non-blank and no registration is running.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        string? _userName;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        string? _key;

        public RelayCommand SaveCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        

        public event EventHandler<RegResult>? RegisteredChanged;
        public event EventHandler CloseEvent;
        public RegisterViewData()
        {
            SaveCommand = new RelayCommand(OnSave, CanSave);
            CloseCommand = new RelayCommand(OnClose, CanClose);
            
        }
        private bool CanClose()
        {
            return !isBusy;
        }

        /// <summary>
        /// The setter returns early when the value is unchanged; otherwise it tells both commands
        /// to re-evaluate CanExecute, which disables Save and Close while a registration is in
        /// progress.
        /// </summary>
        bool isBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                CloseCommand.NotifyCanExecuteChanged();
                SaveCommand.NotifyCanExecuteChanged();
            }
        }

        private void OnClose()
        {
            OnCloseEvent();
        }

        private bool CanSave()
        {
            if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Key))
                return false;
            return !isBusy;
        }

        private async void OnSave()
        {
            await RegisterImageflow();
        }

        public bool DemoExpired { get; set; }
        public bool ResetLicenses { get; set; }
        public Guid InstallGuid { get; set; }
        /// <summary>
        /// With IsRegistered true and an ExpiryDate, this gives the activated text followed by ",
        /// expires" and the long date; without a date, only the activated text. When not
        /// registered, the expiry date is ignored.
        /// </summary>
        public string? RegisterPrompt
        {
            get
            {
                if (IsRegistered)
                {
                    if (ExpiryDate.HasValue)
                        return $"{activatedPrompt}, expires {ExpiryDate.Value.ToLongDateString()}";
                    return activatedPrompt;
                }
                return unactivatedPrompt;

            }
        }

        private async Task RegisterImageflow()
        {
            isBusy = true;
            if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Key))
            {
                System.Windows.MessageBox.Show("Registered name and Key are required."
                    , caption: "Registration"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Warning);
                IsRegistered = false;

                return;
            }

            // A user named Demo whose demo period has expired is told that the license is not
            // valid, and IsRegistered is cleared.
            if (DemoExpired && (UserName == "Demo"))
            {
                IsRegistered = false;
                System.Windows.MessageBox.Show("The software license user name and key are not valid."
                 , caption: "Registration"
                 , MessageBoxButton.OK
                 , MessageBoxImage.Information);

            }

            // The local check uses the "IF" application prefix, and online activation is attempted
            // only when it passes. IsRegistered is then set by the regAlert handler, not by the
            // bool that ActivateRegistration returns.
            if (RUser.User.VerifyIflowUser(UserName, Key))
            {
                var checkRegistration = new RegistrationCheck();
                // The handler is attached before activation starts so that alerts raised during
                // the request reach this view model. It is detached once the request finishes.
                checkRegistration.regAlert += RegistrationCheck_regAlert;

                if (!await checkRegistration.ActivateRegistration(UserName, Key, InstallGuid, false))
                {
                    System.Windows.MessageBox.Show("The online registration failed. Try again later."
                        , caption: "Registration"
                        , MessageBoxButton.OK
                        , MessageBoxImage.Warning);
                }
                checkRegistration.regAlert -= RegistrationCheck_regAlert;
            }
            else
            {
                System.Windows.MessageBox.Show("Invalid"
                    , caption: "Registration"
                    , MessageBoxButton.OK
                    , MessageBoxImage.Warning);
                IsRegistered = false;
            }
            isBusy = false;
        }

        /// <summary>
        /// Copies the expiry date and success flag into the bound properties, which also refreshes
        /// RegisterPrompt, then forwards the result to subscribers of RegisteredChanged.
        /// </summary>
        private void RegistrationCheck_regAlert(object? sender, RegResult regResult)
        {
            ExpiryDate = regResult.ExpiryDate;
            IsRegistered = regResult.Success;
            OnRegisteredChanged(regResult);
        }

        protected virtual void OnRegisteredChanged(RegResult e)
        {
            RegisteredChanged?.Invoke(this, e);
        }
        protected virtual void OnCloseEvent()
        {
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}

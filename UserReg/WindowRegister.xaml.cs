/*
 * Hosts the registration dialog. The constructor fills the RegisterViewData resource declared in
 * the XAML from the caller's values. Once the window has loaded, it closes on the view model's
 * CloseEvent and re-raises the view model's RegisteredChanged to its own subscribers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UserReg;

/// <summary>
/// Interaction logic for WindowRegister.xaml
/// </summary>
public partial class WindowRegister : Window
{
    public event EventHandler<RegResult>? RegisteredChanged;
    RegisterViewData _registerViewData;

    public WindowRegister(string username, string key, Guid installGuid,
                            bool isRegistered, DateTime expiryDate,
                            bool demoExpired)
    {
        InitializeComponent();
        // The view model is taken from the window resources so that the XAML bindings and this
        // code share one instance. This must follow InitializeComponent, which creates those
        // resources.
        _registerViewData = Resources["RegisterViewData"] as RegisterViewData;
        _registerViewData.Key = key;
        _registerViewData.UserName = username;
        _registerViewData.DemoExpired = demoExpired;
        _registerViewData.IsRegistered = isRegistered;
        _registerViewData.InstallGuid = installGuid;
        // DateTime.MinValue means no expiry date. It becomes null, so RegisterPrompt shows no
        // expiry text.
        if (expiryDate == DateTime.MinValue)
        {
            _registerViewData.ExpiryDate = default(DateOnly?);
        }
        else
        {
            _registerViewData.ExpiryDate = DateOnly.FromDateTime(expiryDate);
        }

    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The handlers are attached in Loaded, so events raised before the window loads are not
        // forwarded.
        _registerViewData.RegisteredChanged += _registerViewData_RegisteredChanged;
        _registerViewData.CloseEvent += _registerViewData_CloseEvent;
    }

    private void _registerViewData_CloseEvent(object? sender, EventArgs e)
    {
        Close();
    }

    private void _registerViewData_RegisteredChanged(object? sender, RegResult e)
    {
       RegisteredChanged(sender, e);
    }
}

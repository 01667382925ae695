/*
 * Defines the result type sent to listeners and RegistrationCheck, which runs activation and reset
 * requests through Activation and converts its RegistrationEventArgs into RegResult events. Each
 * request creates a new Activation and subscribes Activation_regAlert to it, so callers receive
 * results through regAlert.
 */
using ErrorReporter;

namespace UserReg;
public enum RegisteredEnum
{
    NotRegistered = 0,
    NearExpiry = 1,
    Registered = 2
};
/// <summary>
/// The message constructor takes an explicit success flag. The key constructor always sets Success
/// to true and leaves Message empty.
/// </summary>
public class RegResult : EventArgs
{
    public RegResult(RegisterAction action, Guid installGuid, string message, bool success)
    {
        Action = action;
        InstallGuid = installGuid;
        Message = message;
        Success = success;
    }

    public RegResult(RegisterAction action, Guid installGuid, string key, string? userName, DateOnly? expiryDate)
    {
        Action = action;
        InstallGuid = installGuid;
        Key = key;
        ExpiryDate = expiryDate;
        UserName = userName;
        Success = true;
        Message = string.Empty;
    }

    public RegisterAction Action { get; set; }

    public bool Success { get; init; }
    public string Message { get; init; }

    public Guid InstallGuid { get; init; }
    public string? UserName { get; init; }
    public string? Key { get; init; }
    public DateOnly? ExpiryDate { get; init; }
}

public delegate void RegAlertEvent(object? sender, RegResult regResult);

public class RegistrationCheck
{
    private Guid _installGuid;

    public event RegAlertEvent? regAlert;

    public async Task<bool> ActivateRegistration(string userName, string key, Guid installGuid, bool reset)
    {
        // An empty install GUID is replaced with a new one, so the request always carries an
        // identifier; the value used is kept in _installGuid.
        _installGuid = installGuid;
        if (_installGuid == Guid.Empty)
            _installGuid = Guid.NewGuid();

        var activation = new Activation();
        activation.regAlert += Activation_regAlert;
        var machineName = Environment.MachineName;
        // The machine name is sent as BoxDetails together with the caller's user name, key and
        // reset flag.
        return await activation.ActivateApi(new UserRegister
        { UserName = userName, Key = key, Guid = _installGuid,  BoxDetails = machineName, Reset = reset}, 2);
    }

    public async Task ResetRegistration(string userName)
    {
        var activation = new Activation();
        activation.regAlert += Activation_regAlert;
        await activation.ResetApi(userName, 5);
    }

    /// <summary>
    /// Unsuccessful results are dropped and raise no event. Critical results become a RegResult
    /// carrying the message with Success false. All other results carry the key, user name and
    /// expiry date with Success true.
    /// </summary>
    private void Activation_regAlert(object? sender, RegistrationEventArgs registrationEventArgs)
    {
        if (!registrationEventArgs.Success)
            return;
        if (registrationEventArgs.IsCritical)
        {
            OnRegAlert(new RegResult(registrationEventArgs.registerAction, registrationEventArgs.InstallGuid,
                registrationEventArgs.Message, false));
            return;
        }

        OnRegAlert(new RegResult(registrationEventArgs.registerAction, registrationEventArgs.InstallGuid,
            registrationEventArgs.Key, registrationEventArgs.UserName, registrationEventArgs.ExpiryDate));
    }

    protected virtual void OnRegAlert(RegResult regResult)
    {
        regAlert?.Invoke(this, regResult);
    }
}

/*
 * Payload of Activation's regAlert event. The constructor sets only the action; initializers fill
 * the other fields, and any they skip keep their defaults.
 */
namespace ErrorReporter;

public class RegistrationEventArgs : EventArgs
{
    public RegisterAction registerAction;
    public string UserName;
    public string Key;
    public bool Success;
    public bool IsCritical;
    public Guid InstallGuid;
    public string Message;
    public DateOnly? ExpiryDate;
    public RegistrationEventArgs(RegisterAction action)
    {
        registerAction = action;
    }
}

/*
 * Sends activation and reset requests to the HTTP API at ApiData.Url and reports their outcomes to
 * subscribers through the regAlert event. Both calls post a JSON body and retry by recursing with
 * a decremented counter after a short delay, stopping once the counter drops below zero. The
 * constructor widens the process-wide TLS protocol setting and ResetApi narrows it to TLS 1.2, so
 * whichever ran last governs later connections. CheckInstall stands alone and supplies the install
 * Guid that goes into a request.
 */
using System.Net;

namespace ErrorReporter;

public sealed class Activation
{
    public delegate void RegAlert(object sender, RegistrationEventArgs registrationEventArgs);
    public event RegAlert? regAlert;

    public Activation()
    {
        // ServicePointManager.SecurityProtocol is static, so this affects every HTTP connection in
        // the process, not only this instance.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls 
                                               | SecurityProtocolType.Tls11 
                                               | SecurityProtocolType.Tls12;
    }

    /// <summary>
    /// An empty Guid is replaced with a fresh one and any other value is passed through, so an id
    /// stays stable once it has been generated.
    /// </summary>
    public static Guid CheckInstall(Guid installkey)
    {
        if (installkey == Guid.Empty)
        {
            return Guid.NewGuid();
        }
        return installkey;
    }

    /// <summary>
    /// With the default retry of 2 the request is tried up to three times (retry 2, 1, 0), and the
    /// call with -1 returns false. A successful HTTP status returns true even when the server's
    /// result reports failure; that case shows only as a critical alert.
    /// </summary>
    public async Task<bool> ActivateApi(UserRegister activationrequest, int retry = 2)
    {
        if (retry < 0)
        {
            return false;
        }
        // The whole request object is serialized as JSON, and the body is rebuilt on each
        // recursive attempt.
        HttpContent content = new ObjectContent<UserRegister>(activationrequest, new System.Net.Http.Formatting.JsonMediaTypeFormatter());

        try
        {
            HttpClient client = ApiData.GetHttpClient();

            var url = ApiData.Url + "/PostActivateAndReset/";
            HttpResponseMessage serverResponse = await client.PostAsync(url, content);

            if (serverResponse.IsSuccessStatusCode)
            {
                var result = await serverResponse.Content.ReadAsAsync<RegisterResult>();

                if (result.Success)
                {
                    
                    // DateOnly.FromDateTime keeps only the calendar date and drops the time of
                    // day; a missing expiry stays null.
                    DateOnly? dateOnly = result.ExpiryDate != null ? DateOnly.FromDateTime((DateTime)result.ExpiryDate) : null;

                    // The alert carries the submitted user name, key and install Guid back to
                    // subscribers together with the server's expiry and message.
                    OnRegAlert
                        (new RegistrationEventArgs(RegisterAction.Activate)
                        {
                            Success = true, IsCritical = false,
                            ExpiryDate = dateOnly,
                            Message = result.Message,
                            UserName = activationrequest.UserName, Key = activationrequest.Key, InstallGuid = activationrequest.Guid
                        });
                    return true;
                }
                // Success is true here because the call went through; IsCritical marks that the
                // result's own Success flag was false.
                OnRegAlert(new RegistrationEventArgs(RegisterAction.Activate){Success = true, IsCritical = true, Message = result.Message});
                return true;
            }

            // A non-success status waits one second and retries; the pre-decrement passes the
            // reduced count to the next attempt.
            await Task.Delay(1000);
            return await ActivateApi(activationrequest, --retry);
        }
        catch (Exception)
        {
            // Any exception, including one from reading the response body, is retried just like a
            // failed status.
            await Task.Delay(1000);
            return await ActivateApi(activationrequest, --retry);
        }
    }

    /// <summary>
    /// The default of 5 allows up to six attempts. The outcome reaches callers as regAlert events
    /// tagged Deactivate, and the returned task yields null.
    /// </summary>
    public async Task<RegisterResult?> ResetApi(string userName, int retry = 5)
    {
        if (retry < 0)
        {
            return null;
        }

        // This overrides the constructor's protocol setting for the whole process.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        // The body is only the user name, serialized as a JSON string.
        HttpContent content = new ObjectContent<string>(userName, new System.Net.Http.Formatting.JsonMediaTypeFormatter());
        try
        {
            HttpClient client = ApiData.GetHttpClient();
            var url = ApiData.Url + "/PostReset/";
            var response = await client.PostAsync(url, content);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content == null)
                {
                    OnRegAlert(new RegistrationEventArgs(RegisterAction.Deactivate)
                    {
                        Success = false,
                        IsCritical = false,
                        Message = "Service failure"
                    });
                }
                // The server answers with a JSON boolean. True raises a non-critical alert with
                // the key, user name and install Guid set to empty values, and false raises a
                // critical one.
                if (await response.Content.ReadAsAsync<bool>())
                {
                    OnRegAlert(new RegistrationEventArgs(RegisterAction.Deactivate)
                    {
                        Success = true,
                        IsCritical = false,
                        Message = "Reset",
                        Key = string.Empty,
                        UserName = string.Empty,
                        InstallGuid = Guid.Empty
                    });
                }
                else
                {
                    OnRegAlert(new RegistrationEventArgs(RegisterAction.Deactivate)
                    {
                        Success = true,
                        IsCritical = true,
                        Message = "Error"
                    });
                }
            }
            else
            {
                // Status failures retry after 500 ms and exceptions after 2 s.
                await Task.Delay(500);
                return await ResetApi(userName, --retry);
            }

            return null;
        }
        catch (Exception)
        {
            await Task.Delay(2000);
            return await ResetApi(userName, --retry);
        }
    }

    /// <summary>
    /// The null-conditional invoke makes raising the event a no-op when nobody has subscribed.
    /// </summary>
    private void OnRegAlert(RegistrationEventArgs registrationeventargs)
    {
        regAlert?.Invoke(this, registrationeventargs);
    }
}

/*
 * Posts error reports and service events to the API as JSON, stamping each with details from the
 * static UserId before sending. Both methods retry by recursing with a decremented counter. A
 * non-success status waits 500 ms and an exception waits 2 s, and once the counter falls below
 * zero the result is false. With the default of 5 that is up to six attempts.
 */
using System.Net;

namespace ErrorReporter;

public class Errors
{
    public async Task<bool> RegisterEventApi(ImageFlowServiceEvent serviceEvent, int retry = 5)
    {
        if (retry < 0)
        {
            return false;
        }
        // The event is changed in place, so the caller's instance also receives the user name.
        serviceEvent.UserName = UserId.UserName;

        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        HttpContent content = new ObjectContent<ImageFlowServiceEvent>(serviceEvent, new System.Net.Http.Formatting.JsonMediaTypeFormatter());
        try
        {
            HttpClient client = ApiData.GetHttpClient();
            var url = ApiData.Url + "/PostEvent/";
            var response = await client.PostAsync(url, content);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            await Task.Delay(500);

            return await RegisterEventApi(serviceEvent, --retry);
        }
        catch (Exception)
        {
            await Task.Delay(2000);
            return await RegisterEventApi(serviceEvent, --retry);
        }

    }

    public async Task<bool> RegisterErrorApi(ImageFlowError error, int retry = 5)
    {
        if (retry < 0)
        {
            return false;
        }

        error.UserId = UserId.UserName;
        error.Version = UserId.Version;
        // LabName is always sent as an empty string, replacing any value the caller set.
        error.LabName = "";

        // Sets TLS 1.2 for the whole process before each attempt.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        HttpContent content = new ObjectContent<ImageFlowError>(error, new System.Net.Http.Formatting.JsonMediaTypeFormatter());
        try
        {
            HttpClient client = ApiData.GetHttpClient();
            var url = ApiData.Url + "/PostError/";
            var response = await client.PostAsync(url, content);
             if (response.IsSuccessStatusCode)
            {
                return true;
            }

            await Task.Delay(500);
            return await RegisterErrorApi(error, --retry);
        }
        catch (Exception)
        {
            await Task.Delay(2000);
            return await RegisterErrorApi(error, --retry);
        }
    }
}

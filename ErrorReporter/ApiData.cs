/*
 * Holds the base API address, which can be changed at runtime, and builds a new HttpClient on each
 * call that carries the ApiKey header.
 */
using System.Net.Http.Headers;

namespace ErrorReporter;

public static class ApiData
{
    private static string url = "https://licensing.example/api/If";

    public static string Url { get => url; set => url = value; }

    public static HttpClient GetHttpClient()
    {
        return new HttpClient
        {
            DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } }
        };
    }
}

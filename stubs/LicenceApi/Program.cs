// Stand-in for the licensing/error-report web API that ErrorReporter posts to (ApiData.Url), for runs and tests
// on this machine. It appends each error and event it receives to a file, one JSON line each, and as a licence
// server it always refuses: no activation, no reset.
// Start: dotnet run --project stubs/LicenceApi -- <port> [file]   (127.0.0.1 only; file defaults to LicenceApi.jsonl in temp)
using System.Text.Json;
using ErrorReporter;
using Microsoft.AspNetCore.Mvc;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var file = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "LicenceApi.jsonl"));

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
var fileLock = new object();

// The client sends its key in an "ApiKey" header on every call; a call without one is turned away.
app.Use(async (context, next) =>
{
    if (string.IsNullOrEmpty(context.Request.Headers["ApiKey"]))
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

app.MapPost("/PostError/", (ImageFlowError error) => Store("error", error));
app.MapPost("/PostEvent/", (ImageFlowServiceEvent serviceEvent) => Store("event", serviceEvent));
app.MapPost("/PostActivateAndReset/", (UserRegister request) => new RegisterResult
{
    Success = false,
    Message = $"Activation refused for '{request.UserName}': this stand-in server activates no licence."
});
app.MapPost("/PostReset/", ([FromBody] string userName) => false);

Console.WriteLine($"LicenceApi stand-in on http://127.0.0.1:{port}, storing to {file}");
app.Run();

IResult Store<T>(string kind, T item)
{
    var line = JsonSerializer.Serialize(new { Kind = kind, Received = DateTime.Now, Item = item });
    lock (fileLock)
    {
        File.AppendAllText(file, line + Environment.NewLine);
    }
    return Results.Ok();
}

/*
 * Runs the licence service as a child dotnet process for the error reporting and activation tests.
 * LicenceApiServer is an xUnit class fixture, so one process serves every test in LicenceApiTests.
 * It waits until its port accepts TCP connections, then points the static ApiData.Url at it. The
 * tests check that an error report lands in the service's JSON lines store, that reporting fails
 * when nothing listens, and that a refused activation still counts as an answer while the refusal
 * reaches the regAlert event.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using ErrorReporter;
using UserReg;

namespace BackEnd.Tests;

/// <summary>Runs the LicenceApi stand-in (built beside the tests) on a free 127.0.0.1 port and points ApiData.Url at it.</summary>
public sealed class LicenceApiServer : IDisposable
{
    /// <summary>
    /// The service is given this file as its store, and the tests read it back line by line.
    /// </summary>
    public readonly string StoreFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "api.jsonl");
    readonly Process _process;

    public LicenceApiServer()
    {
        var port = FreePort();
        _process = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "LicenceApi.dll"), port.ToString(), StoreFile },
            RedirectStandardOutput = true
        })!;
        // Reading stdout asynchronously drains the redirected output, so the child does not block
        // on a full pipe.
        _process.BeginOutputReadLine();
        // Retries the connection every 200 ms. After 100 failed tries, about 20 seconds, the
        // filter stops matching and the SocketException escapes the constructor.
        for (var tries = 0; ; tries++)
        {
            try { using var client = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) when (tries < 100) { Thread.Sleep(200); }
        }
        ApiData.Url = $"http://127.0.0.1:{port}";
    }

    /// <summary>
    /// Binding port 0 makes the operating system choose an unused port, which is read back and
    /// released for the caller to use.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // WaitForExit after Kill ensures the process has ended before disposal returns.
        _process.Kill();
        _process.WaitForExit();
    }
}

public class LicenceApiTests(LicenceApiServer server) : IClassFixture<LicenceApiServer>
{
    static ImageFlowError NewError() =>
        new() { Id = Guid.NewGuid(), DateTime = DateTime.UtcNow, ErrorType = "Printing", Error = "Printer offline" };

    [Fact]
    public async Task ErrorReportIsStoredWithItsTypeAndText()
    {
        var error = NewError();
        Assert.True(await new Errors().RegisterErrorApi(error));

        // Picks the one stored line containing this error's Id, since other tests write to the
        // same file. The stored record nests the error under an Item property.
        var line = Assert.Single(File.ReadAllLines(server.StoreFile), l => l.Contains(error.Id.ToString()));
        var item = JsonDocument.Parse(line).RootElement.GetProperty("Item");
        Assert.Equal("Printing", item.GetProperty("ErrorType").GetString());
        Assert.Equal("Printer offline", item.GetProperty("Error").GetString());
    }

    [Fact]
    public async Task ErrorReportFailsAfterItsRetriesWhenTheApiIsDown()
    {
        var url = ApiData.Url;
        // Points the shared URL at a port just found free, where nothing listens. The finally
        // block restores it so later tests reach the server again.
        ApiData.Url = $"http://127.0.0.1:{LicenceApiServer.FreePort()}";
        try
        {
            Assert.False(await new Errors().RegisterErrorApi(NewError(), 1));
        }
        finally
        {
            ApiData.Url = url;
        }
    }

    [Fact]
    public async Task ActivationIsRefusedWithTheServersMessage()
    {
        RegResult? result = null;
        var check = new RegistrationCheck();
        // regAlert delivers the RegResult, and the handler keeps it for the asserts.
        check.regAlert += (_, r) => result = r;

        // A reply counts as an answer; the refusal itself reaches the listener.
        Assert.True(await check.ActivateRegistration("Photo Lab Ltd", "2345678ABCDEFGHJKLMNPQRS2345678", Guid.Empty, false));

        Assert.NotNull(result);
        Assert.False(result.Success);
        Assert.Equal(RegisterAction.Activate, result.Action);
        Assert.Contains("refused for 'Photo Lab Ltd'", result.Message);
    }
}

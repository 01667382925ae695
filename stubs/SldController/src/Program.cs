// Stand-in for the SLD/SLD3000 controller devices (other PCs in a lab): a console program that
// serves the SLD rpcs on 127.0.0.1 port 9941 and the SLD3000 rpcs on port 9943.
// Arguments: --settings <file> (default sldcontroller.json beside the program),
// --output <folder> (default ./output), --sld-port <n>, --sld3000-port <n>.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace SldController
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await using var app = await StartAsync(args);
            Console.WriteLine("SLD controller stand-in running; Ctrl+C stops it.");
            await app.WaitForShutdownAsync();
        }

        public static async Task<WebApplication> StartAsync(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args });
            var settingsFile = builder.Configuration["settings"] ?? Path.Combine(AppContext.BaseDirectory, "sldcontroller.json");
            var settings = JsonSerializer.Deserialize<SldControllerSettings>(File.ReadAllText(settingsFile))
                           ?? throw new InvalidDataException(settingsFile);
            var output = Path.GetFullPath(builder.Configuration["output"] ?? "output");
            var sldPort = builder.Configuration.GetValue("sld-port", settings.SldPort);
            var sld3000Port = builder.Configuration.GetValue("sld3000-port", settings.Sld3000Port);

            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(options =>
            {
                // The controller clients speak plain HTTP/2 (no TLS).
                options.Listen(IPAddress.Loopback, sldPort, l => l.Protocols = HttpProtocols.Http2);
                options.Listen(IPAddress.Loopback, sld3000Port, l => l.Protocols = HttpProtocols.Http2);
            });
            builder.Services.AddGrpc(options => options.MaxReceiveMessageSize = null);
            builder.Services.AddSingleton(new SldControllerService(settings, output));

            var app = builder.Build();
            app.MapGrpcService<SldControllerService>();
            await app.StartAsync();
            Console.WriteLine($"Ports {sldPort} (SLD) and {sld3000Port} (SLD3000), orders into {output}");
            return app;
        }
    }
}

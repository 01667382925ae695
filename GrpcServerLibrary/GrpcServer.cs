/*
 * Runs a generic host whose lifetime the caller controls. StartServer stores the status service in
 * a static property on Startup, then builds and starts the host. StopServer stops that host, and
 * Dispose releases it once.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace GrpcServerLibrary
{
    public class GrpcServer : IDisposable
    {
        private IHost? host;
        private bool _disposed = false;

        public async Task StartServer(GrpcServiceStatus statusService)
        {
            // A null service throws here, before the try block, so it is not wrapped as a start
            // failure.
            Startup.StatusService = statusService ?? throw new ArgumentNullException(nameof(statusService));
            try
            {
                host = Server.CreateHostBuilder([]).Build();
                await host.StartAsync();
                _ = host.Services.GetService(typeof(GrpcServiceStatus));
            }
            catch (Exception ce)
            {
                // Wraps any build or start failure, keeping the cause as InnerException.
                throw new Exception("Cannot start server", ce);
            }
        }

        public async Task StopServer()
        {
            // Calling stop before a successful start returns quietly.
            if (host == null) { return; }
            try
            {
                await host.StopAsync();
            }
            catch (Exception ce)
            {
                throw new Exception("Cannot stop server", ce);
            }
        }

        private void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                host?.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Eto.Forms;
using FoveaServer;
using Xunit;

namespace RhinoToFOVEA.Tests
{
    /// <summary>
    /// Rhino's UI for the tests: the Eto Gtk application, one a process, looping on a thread of its
    /// own. The tests run the plug-in's calls in that loop, as Rhino runs its commands.
    /// </summary>
    public sealed class RhinoUi : IDisposable
    {
        private readonly Thread _thread;
        private Application _app;

        public RhinoUi()
        {
            var started = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                _app = new Application(new Eto.GtkSharp.Platform());
                _app.Initialized += (s, e) => started.Set();
                _app.Run();
            });
            _thread.Start();
            started.Wait();
        }

        public T Run<T>(Func<T> call) => _app.InvokeAsync(call).GetAwaiter().GetResult();

        public void Dispose()
        {
            _app.AsyncInvoke(_app.Quit);
            _thread.Join();
        }

        /// <summary>The FOVEA stand-in on a free loopback port, storing uploads in a new folder.</summary>
        public static FoveaApiServer StartServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var server = new FoveaApiServer(port, Path.Combine(Path.GetTempPath(), "FoveaServer.Tests." + Guid.NewGuid().ToString("N")));
            server.Start();
            return server;
        }
    }

    [CollectionDefinition(nameof(RhinoUi))]
    public class RhinoUiCollection : ICollectionFixture<RhinoUi>
    {
    }
}

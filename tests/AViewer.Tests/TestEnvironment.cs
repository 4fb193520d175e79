using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AViewer.Server;
using AViewer.Service.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AViewer.Tests
{
    /// <summary>
    /// One program folder and one back-end stand-in for the whole test run: the program folder
    /// must be set before SQLiteHelper is first used, and the server address before URL is read.
    /// </summary>
    internal static class TestEnvironment
    {
        internal static string AppPath { get; }
        internal static BackendServer Server { get; }

        static TestEnvironment()
        {
            AppPath = Path.Combine(Path.GetTempPath(), "aviewer-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(AppPath);
            AppData.AppPath = AppPath;

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("AVIEWER_SERVER", $"http://localhost:{port}/");
            Server = new BackendServer(port, Path.Combine(AppPath, "server.json"));
            Server.Start();
        }

        /// <summary>Sets the program folder and starts the server, once.</summary>
        internal static void Init() { }
    }
}

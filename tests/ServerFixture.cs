/*
 * Prepares the shared server for the tests. The constructor runs a registry shell script to
 * completion. Then, if nothing accepts TCP connections on the loopback port, it launches the
 * server executable under mono and polls until the server listens. Dispose kills only a process
 * this fixture started itself. Root comes from walking up from the test binaries to the directory
 * that holds the solution file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SeltaDex.Tests
{
    /// <summary>
    /// Runs the registry step (stubs/registry.sh) and starts the server stand-in (stubs/Server) on 127.0.0.1:8765,
    /// the address of the app.config beside BelteVex.dll, unless something already listens there.
    /// Test classes that reach the server join it with [Collection("Server")].
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const int Port = 8765;
        public const string UserName = "designer@seltadex.example";
        public const string Password = "Carbon-2030";
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        private readonly Process server;

        public ServerFixture()
        {
            // The script runs each time the fixture is created, even when a server already
            // listens, and WaitForExit blocks until it ends.
            Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(Root, "stubs", "registry.sh") + "\"") { UseShellExecute = false }).WaitForExit();

            if (Listening())
                return;

            // tests/bin/<Configuration>/net48 -> stubs/Server/bin/<Configuration>/net48
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).Parent.Name;
            string exe = Path.Combine(Root, "stubs", "Server", "bin", configuration, "net48", "Server.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port) { UseShellExecute = false });

            // Polls at most 150 times with 200 ms sleeps, about 30 seconds. After that the
            // constructor returns without error whether or not the server listens.
            for (int i = 0; i < 150 && !Listening(); i++)
                Thread.Sleep(200);
        }

        public void Dispose()
        {
            if (server != null && !server.HasExited)
                server.Kill();
        }

        private static bool Listening()
        {
            try
            {
                // A completed connection counts as listening, and the client is disposed at once.
                // A refused connection raises SocketException and gives false.
                using (new TcpClient("127.0.0.1", Port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string FindRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "SeltaDex.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            return dir;
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}

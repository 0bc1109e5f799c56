using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FenleLio.Tests.Harness
{
    /// <summary>
    /// The back-end stand-in (stubs/Server), started for one test on a free loopback port, with a
    /// state file when it is to be restarted. The one-time codes it would send are read from its
    /// console.
    /// </summary>
    public sealed class ServerStandIn : IDisposable
    {
        private readonly string _arguments;
        private Process _process;
        private readonly List<string> _lines = new List<string>();

        public ServerStandIn(string stateFile = null)
        {
            var port = FreePort();
            var httpsPort = FreePort();

            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
            var dll = Path.Combine(RepositoryRoot, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
            _arguments = $"\"{dll}\" --port {port} --https-port {httpsPort}" + (stateFile == null ? "" : $" --state \"{stateFile}\"");
            BaseUrl = $"http://127.0.0.1:{port}/";
            AzureAdAuthority = $"https://127.0.0.1:{httpsPort}/organizations";
            Start();
        }

        private void Start()
        {
            var mark = Mark();
            _process = Process.Start(new ProcessStartInfo("dotnet", _arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            })!;
            _process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            WaitForLine(line => line.StartsWith("Server listening"), mark, "the server to start");
        }

        /// <summary>
        /// The server is stopped and started again on the same addresses.
        /// </summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        public static string RepositoryRoot
        {
            get
            {
                var directory = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(directory.FullName, "FenleLio.sln")))
                    directory = directory.Parent!;
                return directory.FullName;
            }
        }

        public string BaseUrl { get; }

        /// <summary>
        /// The Azure AD authority the server stands in for (its HTTPS address).
        /// </summary>
        public string AzureAdAuthority { get; }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// How many lines the server has written so far; a later wait looks only at newer lines.
        /// </summary>
        public int Mark()
        {
            lock (_lines)
                return _lines.Count;
        }

        /// <summary>
        /// The newest one-time code the server made for the user on that channel (email, sms,
        /// authenticator, ...) after the mark.
        /// </summary>
        public string WaitForCode(string login, string channel, int mark = 0)
        {
            return WaitForLine(line => line.StartsWith($"[code] {login} {channel}"), mark, $"a {channel} code for {login}").Split(' ').Last();
        }

        public int Count(Func<string, bool> match, int mark)
        {
            lock (_lines)
                return _lines.Skip(mark).Count(match);
        }

        public string WaitForLine(Func<string, bool> match, int mark, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < deadline)
            {
                lock (_lines)
                {
                    var line = _lines.Skip(mark).LastOrDefault(match);
                    if (line != null)
                        return line;
                }
                Thread.Sleep(50);
            }
            lock (_lines)
                throw new TimeoutException($"Waited for {what}; the server wrote:\n{string.Join("\n", _lines)}");
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}

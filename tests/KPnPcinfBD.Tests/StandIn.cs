using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KPnPcinfBD.Tests
{
    /// <summary>
    /// The built stand-in back end, run as its own process on a free loopback port, so that a test
    /// can kill it and start it again.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly string Port = FreePort();
        readonly StringBuilder output = new StringBuilder();
        Process process;

        public StandIn()
        {
            Start();
        }

        public static string FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return port;
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        void Start()
        {
            lock (output)
                output.Clear();
            process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "KPnPcinfWCF.dll") + " " + Port) { RedirectStandardOutput = true });
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            Printed("listening");
        }

        /// <summary>Waits a few seconds for the stand-in to print the text.</summary>
        public bool Printed(string text)
        {
            return SpinWait.SpinUntil(() => { lock (output) return output.ToString().Contains(text); }, 10000);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace GarreRa.Tests
{
    // Starts stubs/Dongle (built and named by stubs/bench.sh) and stops it when disposed.
    public sealed class DongleStandIn : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public DongleStandIn(string arguments = "")
        {
            string exe = Environment.GetEnvironmentVariable("GARRERA_DONGLE");
            Assert.False(string.IsNullOrEmpty(exe), "run the tests through stubs/bench.sh");
            process = new Process();
            // The executable path is quoted so that a path with spaces stays one argument to mono;
            // the extra arguments follow unquoted.
            process.StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            ManualResetEventSlim ready = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) =>
            {
                // Null marks the end of the output stream.
                if (e.Data == null) return;
                lock (lines) lines.Add(e.Data);
                if (e.Data.StartsWith("ready")) ready.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "the dongle stand-in did not start");
        }

        public string Log
        {
            get { lock (lines) return string.Join("\n", lines); }
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            process.WaitForExit(10000);
        }
    }
}

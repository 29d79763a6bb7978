/*
 * Helpers for the tests: a logger that keeps every line for substring checks, polling with a
 * bounded wait, isolated copies of the program's Boards folder, and the FirmwareStandIn process
 * that serves a port path. FirmwareStandIn and ProgramDir.Copy both use Wait and ProgramDir.Bin.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace NorraTia.Tests
{
    /// <summary>
    /// Keeps what is logged, from any thread.
    /// </summary>
    class ListLogger : ILogger
    {
        private List<string> _lines = new List<string>();

        public void WriteLine(string text)
        {
            lock (_lines)
                _lines.Add(text);
        }

        /// <summary>
        /// Matches substrings, so a test can check part of a line.
        /// </summary>
        public bool Has(string part)
        {
            lock (_lines)
                return _lines.Any(l => l.Contains(part));
        }
    }

    static class Wait
    {
        public static bool Until(Func<bool> done)
        {
            // Polls up to 100 times at 50 ms, about five seconds, and then checks once more; it
            // returns the result instead of throwing.
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(50);
            return done();
        }
    }

    static class ProgramDir
    {
        public static string Bin
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// A new folder holding a copy of the program's Boards folder, so that saved
        /// configurations stay apart.
        /// </summary>
        public static string Copy()
        {
            // A new GUID-named folder per call, so no two copies share files.
            string dir = Path.Combine(Path.GetTempPath(), "norratia-" + Guid.NewGuid().ToString("N"));
            foreach (var f in Directory.GetFiles(Path.Combine(Bin, Core.BOARDSDIR), "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path below Bin: with Bin "/app/bin/" and f
                // "/app/bin/Boards/x.cs", "/Boards/x.cs" is appended to dir.
                string to = dir + f.Substring(Bin.TrimEnd('/').Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            return dir;
        }
    }

    /// <summary>
    /// Runs stubs/fwboard.py, the firmware board's stand-in, on a pseudo-terminal at Port.
    /// </summary>
    public class FirmwareStandIn : IDisposable
    {
        private Process _process;

        public FirmwareStandIn()
        {
            string dir = ProgramDir.Bin;
            // Walks up from Bin, one parent at a time, until a folder with stubs/fwboard.py is
            // found.
            while (!File.Exists(Path.Combine(dir, "stubs", "fwboard.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            // The port is a new, unique path in the temp folder that the script receives as its
            // argument.
            Port = Path.Combine(Path.GetTempPath(), "norratia-fw-" + Guid.NewGuid().ToString("N"));
            _process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "fwboard.py") + "\" \"" + Port + "\"") { UseShellExecute = false });
            // The port counts as ready once that path exists.
            Wait.Until(() => File.Exists(Port));
        }

        public string Port { get; private set; }

        public void Dispose()
        {
            // Kill ends the process when the fixture is disposed.
            _process.Kill();
        }
    }
}

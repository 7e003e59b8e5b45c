/*
 * Gives each test its own working folder and one handle on the example program: the constructor
 * prepares the folder and any config lines, Run feeds a script to standard input and keeps
 * everything printed in Out, and Count, File and Maps then read that output or files left in the
 * folder. Run can be called again on the same folder, which is how a later start sees files an
 * earlier one wrote; each call replaces Out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tests
{
    // Runs the example as its own process in a fresh temporary folder (the plug-in keeps static
    // state), with a script on standard input and, when given, config values written first.
    internal sealed class ExampleRun
    {
        public const string Cfg = "BepInEx/config/com.jalvarix.ungodlyreignfallmapgen.cfg";
        public readonly string Dir;
        public string Out;

        public ExampleRun(params string[] settings)
        {
            Dir = Path.Combine(Path.GetTempPath(), "mapgen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "BepInEx", "config"));
            // Settings are written verbatim as the lines of the config file, so each must already
            // be in the file's own key = value or section form.
            if (settings.Length > 0) System.IO.File.WriteAllLines(Path.Combine(Dir, Cfg), settings);
        }

        public string Run(params string[] script)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "Example.dll");
            var psi = new ProcessStartInfo("dotnet", "\"" + dll + "\"")
            {
                WorkingDirectory = Dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (Process p = Process.Start(psi))
            {
                // Standard output is drained in the background before any input is written, so a
                // child that prints a lot cannot block on a full pipe while the script is still
                // being sent.
                var read = p.StandardOutput.ReadToEndAsync();
                foreach (string l in script) p.StandardInput.WriteLine(l);
                // Closing standard input marks the end of the script for the child.
                p.StandardInput.Close();
                // The run is given 300000 ms, five minutes, before it is killed and the test
                // fails.
                if (!p.WaitForExit(300000)) { p.Kill(); throw new TimeoutException("example did not end"); }
                Out = read.Result;
            }
            return Out;
        }

        public int Count(string pattern) { return Regex.Matches(Out, pattern, RegexOptions.Multiline).Count; }

        public string File(string name) { return System.IO.File.ReadAllText(Path.Combine(Dir, name)); }

        // The lines of each `map` dump, in order.
        public string[][] Maps()
        {
            // A dump is a run of consecutive lines made only of the map characters; any other line
            // ends it, so two dumps separated by text come back as two arrays.
            return Regex.Matches(Out, @"(?:^[KC\^~fTSI"".]+\n)+", RegexOptions.Multiline)
                .Cast<Match>().Select(m => m.Value.TrimEnd('\n').Split('\n')).ToArray();
        }
    }
}

// Stand-in for BepInEx's logging: named log sources that print one line a message to standard output.
using System;

namespace BepInEx.Logging
{
    public enum LogLevel
    {
        Error = 2,
        Warning = 4,
        Info = 16
    }

    public class ManualLogSource
    {
        private static readonly object Sync = new object();

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            string line = "[" + level.ToString().PadRight(7) + ":" + SourceName + "] " + Convert.ToString(data);
            // Plug-ins log from worker threads too; whole lines only.
            lock (Sync)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        public void LogError(object data) { Log(LogLevel.Error, data); }

        public void LogWarning(object data) { Log(LogLevel.Warning, data); }

        public void LogInfo(object data) { Log(LogLevel.Info, data); }
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }
    }
}

// Stand-in for BepInEx's logging: named log sources that print one line a message to standard output.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug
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
            string line = "[" + LevelName(level).PadRight(7) + ":" + SourceName + "] " + Convert.ToString(data);
            // Plug-ins log from worker threads too; whole lines only.
            lock (Sync)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        public void LogFatal(object data) { Log(LogLevel.Fatal, data); }

        public void LogError(object data) { Log(LogLevel.Error, data); }

        public void LogWarning(object data) { Log(LogLevel.Warning, data); }

        public void LogMessage(object data) { Log(LogLevel.Message, data); }

        public void LogInfo(object data) { Log(LogLevel.Info, data); }

        public void LogDebug(object data) { Log(LogLevel.Debug, data); }

        // A combined level is named by its most severe flag.
        private static string LevelName(LogLevel level)
        {
            for (int bit = 1; bit <= (int)LogLevel.Debug; bit <<= 1)
            {
                if (((int)level & bit) != 0) return ((LogLevel)bit).ToString();
            }
            return level.ToString();
        }
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }
    }
}

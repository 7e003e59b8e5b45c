// Stand-in for BepInEx's plug-in base class, its attributes and Paths.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>Base of every plug-in: gives it a log source and a config file named after its metadata.</summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin), false);
            Logger = BepInEx.Logging.Logger.CreateLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), meta);
        }

        protected ManualLogSource Logger { get; }

        protected ConfigFile Config { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new System.Version(Version);
        }

        public string GUID { get; protected set; }

        public string Name { get; protected set; }

        public Version Version { get; protected set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
        }
    }

    public static class Paths
    {
        // Read on each use: the loader lives in the folder the game was started from.
        public static string ConfigPath
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); }
        }
    }
}

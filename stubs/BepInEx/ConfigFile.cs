// Stand-in for BepInEx's ConfigFile: binds settings and keeps them in a plain [Section] / Key = Value text file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly object _sync = new object();
        private readonly BepInPlugin _owner;
        // Bound entries in bind order.
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _byDef = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file that no Bind has claimed, in file order; written back on Save.
        private readonly List<ConfigDefinition> _orphanOrder = new List<ConfigDefinition>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null)
        {
        }

        internal ConfigFile(string configPath, bool saveOnInit, BepInPlugin owner)
        {
            if (string.IsNullOrEmpty(configPath)) throw new ArgumentNullException("configPath");
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = owner;
            SaveOnConfigSet = true;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>When true, every Bind and every value set writes the file.</summary>
        public bool SaveOnConfigSet { get; set; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            CheckName(section, "section");
            CheckName(key, "key");
            if (configDescription != null && configDescription.AcceptableValues != null
                && configDescription.AcceptableValues.ValueType != typeof(T))
                throw new ArgumentException("The acceptable values of " + section + "." + key + " are not of type " + typeof(T).Name + ".");

            var def = new ConfigDefinition(section, key);
            ConfigEntry<T> entry;
            lock (_sync)
            {
                ConfigEntryBase old;
                if (_byDef.TryGetValue(def, out old))
                {
                    var same = old as ConfigEntry<T>;
                    if (same == null)
                        throw new ArgumentException("The setting " + def + " is already bound as " + old.SettingType.Name + ".");
                    return same;
                }

                entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
                string text;
                if (_orphans.TryGetValue(def, out text))
                {
                    entry.SetSerializedValue(text);
                    _orphans.Remove(def);
                    _orphanOrder.Remove(def);
                }
                _entries.Add(entry);
                _byDef.Add(def, entry);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads the file again; every bound entry found in it takes the file's value.</summary>
        public void Reload()
        {
            lock (_sync)
            {
                var read = new List<KeyValuePair<ConfigDefinition, string>>();
                if (File.Exists(ConfigFilePath)) Parse(File.ReadAllLines(ConfigFilePath), read);

                _orphans.Clear();
                _orphanOrder.Clear();
                foreach (var kv in read)
                {
                    ConfigEntryBase e;
                    if (_byDef.TryGetValue(kv.Key, out e))
                    {
                        e.SetSerializedValue(kv.Value);
                    }
                    else
                    {
                        // A key written twice keeps its last value.
                        if (!_orphans.ContainsKey(kv.Key)) _orphanOrder.Add(kv.Key);
                        _orphans[kv.Key] = kv.Value;
                    }
                }
            }
        }

        /// <summary>Writes every section in order of first bind, then sections only the file had.</summary>
        public void Save()
        {
            lock (_sync)
            {
                string nl = Environment.NewLine;
                var sb = new StringBuilder();
                if (_owner != null)
                {
                    sb.Append("## Settings file was created by plugin ").Append(_owner.Name);
                    if (_owner.Version != null) sb.Append(" v").Append(_owner.Version);
                    sb.Append(nl).Append("## Plugin GUID: ").Append(_owner.GUID).Append(nl);
                }
                else
                {
                    sb.Append("## Settings file").Append(nl);
                }

                var sections = new List<string>();
                foreach (ConfigEntryBase e in _entries)
                    if (!sections.Contains(e.Definition.Section)) sections.Add(e.Definition.Section);
                foreach (ConfigDefinition d in _orphanOrder)
                    if (!sections.Contains(d.Section)) sections.Add(d.Section);

                foreach (string section in sections)
                {
                    sb.Append(nl).Append('[').Append(section).Append(']').Append(nl);
                    foreach (ConfigEntryBase e in _entries)
                    {
                        if (e.Definition.Section != section) continue;
                        sb.Append(nl);
                        string desc = e.Description.Description;
                        if (!string.IsNullOrEmpty(desc))
                        {
                            foreach (string line in desc.Replace("\r\n", "\n").Split('\n'))
                                sb.Append("## ").Append(line).Append(nl);
                        }
                        sb.Append("# Setting type: ").Append(e.SettingType.Name).Append(nl);
                        sb.Append("# Default value: ").Append(ConfigValue.ToText(e.DefaultValue, e.SettingType)).Append(nl);
                        sb.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append(nl);
                    }
                    foreach (ConfigDefinition d in _orphanOrder)
                    {
                        if (d.Section != section) continue;
                        sb.Append(nl).Append(d.Key).Append(" = ").Append(_orphans[d]).Append(nl);
                    }
                }

                string dir = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
            }
        }

        // Lines are trimmed; blank lines and '#' comments are skipped; keys before any header have
        // an empty section.
        private static void Parse(string[] lines, List<KeyValuePair<ConfigDefinition, string>> into)
        {
            string section = string.Empty;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                into.Add(new KeyValuePair<ConfigDefinition, string>(new ConfigDefinition(section, key), value));
            }
        }

        private static void CheckName(string name, string what)
        {
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
                throw new ArgumentException("The " + what + " name must not be empty.");
            if (name != name.Trim() || name.IndexOfAny(new[] { '=', '\n', '\r', '[', ']' }) >= 0)
                throw new ArgumentException("The " + what + " name '" + name + "' has a character the file cannot hold.");
        }
    }
}

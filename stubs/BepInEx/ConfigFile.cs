// Stand-in for BepInEx's ConfigFile: binds settings and keeps them in a plain [Section] / Key = Value text file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly BepInPlugin _owner;
        // Bound entries in bind order.
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _byDef = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file that no Bind has claimed yet.
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();

        internal ConfigFile(string configPath, BepInPlugin owner)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = owner;
            SaveOnConfigSet = true;
            if (File.Exists(ConfigFilePath)) Reload();
        }

        public string ConfigFilePath { get; }

        /// <summary>When true, every Bind and every value set writes the file.</summary>
        public bool SaveOnConfigSet { get; set; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var def = new ConfigDefinition(section, key);
            var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            string text;
            if (_orphans.TryGetValue(def, out text))
            {
                entry.SetSerializedValue(text);
                _orphans.Remove(def);
            }
            _entries.Add(entry);
            // A second Bind of the same section and key throws here from Dictionary.Add, unlike
            // BepInEx, which returns the entry already bound for that key.
            _byDef.Add(def, entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads the file again; every bound entry found in it takes the file's value.</summary>
        public void Reload()
        {
            var read = new List<KeyValuePair<ConfigDefinition, string>>();
            Parse(File.ReadAllLines(ConfigFilePath), read);

            _orphans.Clear();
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
                    _orphans[kv.Key] = kv.Value;
                }
            }
        }

        /// <summary>Writes every section in order of first bind.</summary>
        public void Save()
        {
            string nl = Environment.NewLine;
            var sb = new StringBuilder();
            sb.Append("## Settings file was created by plugin ").Append(_owner.Name);
            sb.Append(" v").Append(_owner.Version);
            sb.Append(nl).Append("## Plugin GUID: ").Append(_owner.GUID).Append(nl);

            var sections = new List<string>();
            foreach (ConfigEntryBase e in _entries)
                if (!sections.Contains(e.Definition.Section)) sections.Add(e.Definition.Section);

            foreach (string section in sections)
            {
                sb.Append(nl).Append('[').Append(section).Append(']').Append(nl);
                foreach (ConfigEntryBase e in _entries)
                {
                    if (e.Definition.Section != section) continue;
                    sb.Append(nl);
                    // No acceptable-value line is written in this stub, unlike BepInEx, which adds
                    // one such as "# Acceptable value range: From 0 to 100" when the description
                    // has acceptable values.
                    sb.Append("## ").Append(e.Description.Description).Append(nl);
                    sb.Append("# Setting type: ").Append(e.SettingType.Name).Append(nl);
                    sb.Append("# Default value: ").Append(ConfigValue.ToText(e.DefaultValue, e.SettingType)).Append(nl);
                    sb.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append(nl);
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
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
    }
}

// Stand-in for BepInEx's config entries, descriptions and acceptable value ranges.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    /// <summary>Where a setting lives in the file: its section and key.</summary>
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }

        public string Key { get; }

        public bool Equals(ConfigDefinition other)
        {
            return other != null && string.Equals(Section, other.Section) && string.Equals(Key, other.Key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Section.GetHashCode() * 397) ^ Key.GetHashCode();
            }
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// This stub accepts any minimum and maximum, unlike BepInEx, whose AcceptableValueRange
        /// throws ArgumentException when the minimum is not lower than the maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }

    /// <summary>One bound setting, untyped view.</summary>
    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = configDescription;
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public Type SettingType { get; }

        public object DefaultValue { get; }

        /// <summary>Set takes a value of the setting's type and clamps it.</summary>
        public abstract object BoxedValue { get; set; }

        protected object ClampValue(object value)
        {
            return Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;
        }

        // The value as written in the file.
        internal string GetSerializedValue()
        {
            return ConfigValue.ToText(BoxedValue, SettingType);
        }

        // A value read from the file; unparsable text leaves the entry as it is.
        internal abstract void SetSerializedValue(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue,
            ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            _value = (T)ClampValue(defaultValue);
        }

        /// <summary>
        /// Setting a value raises no SettingChanged event in this stub, unlike BepInEx's
        /// ConfigEntry&lt;T&gt;, which raises one when the value changes.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set { SetValue(value, true); }
        }

        public override object BoxedValue
        {
            get { return _value; }
            set { Value = (T)value; }
        }

        internal override void SetSerializedValue(string text)
        {
            object v;
            if (ConfigValue.TryParse(text, typeof(T), out v)) SetValue((T)v, false);
        }

        private void SetValue(T value, bool save)
        {
            _value = (T)ClampValue(value);
            if (save && ConfigFile.SaveOnConfigSet) ConfigFile.Save();
        }
    }

    /// <summary>Text form of setting values: invariant culture, enums by name.</summary>
    internal static class ConfigValue
    {
        public static string ToText(object value, Type type)
        {
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (type == typeof(float)) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (type.IsEnum) return value.ToString();
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Any type other than an enum, bool or float is read as an int in this stub, unlike
        /// BepInEx, whose converter has its own reader for each supported type, strings among them.
        /// </summary>
        public static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            text = text.Trim();
            try
            {
                if (type.IsEnum)
                {
                    value = Enum.Parse(type, text, true);
                    return true;
                }
                if (type == typeof(bool))
                {
                    bool b;
                    if (!bool.TryParse(text, out b)) return false;
                    value = b;
                    return true;
                }
                if (type == typeof(float))
                {
                    float f;
                    if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return false;
                    value = f;
                    return true;
                }
                int i;
                if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return false;
                value = i;
                return true;
            }
            catch (Exception)
            {
                // Any parse failure keeps the current value.
                value = null;
                return false;
            }
        }
    }
}

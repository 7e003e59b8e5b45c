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

        public override bool Equals(object obj) { return Equals(obj as ConfigDefinition); }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Section ?? string.Empty).GetHashCode() * 397) ^ (Key ?? string.Empty).GetHashCode();
            }
        }

        public override string ToString() { return Section + "." + Key; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? string.Empty;
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }

        public object[] Tags { get; }

        public static ConfigDescription Empty { get { return new ConfigDescription(string.Empty); } }
    }

    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        public Type ValueType { get; }

        public abstract object Clamp(object value);

        public abstract bool IsValid(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue == null) throw new ArgumentNullException("maxValue");
            if (minValue == null) throw new ArgumentNullException("minValue");
            if (minValue.CompareTo(maxValue) > 0)
                throw new ArgumentException("minValue must be lower than maxValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            // Values of another type are left for the entry's conversion to reject.
            if (!(value is T)) return value;
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override bool IsValid(object value)
        {
            return value is T && MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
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
            Description = configDescription ?? ConfigDescription.Empty;
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public Type SettingType { get; }

        public object DefaultValue { get; }

        /// <summary>Set converts the value to the setting's type and clamps it.</summary>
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

        /// <summary>Raised when Value really changes.</summary>
        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _value; }
            set { SetValue(value, true); }
        }

        public override object BoxedValue
        {
            get { return _value; }
            set { Value = (T)ConfigValue.Convert(value, typeof(T)); }
        }

        internal override void SetSerializedValue(string text)
        {
            object v;
            if (ConfigValue.TryParse(text, typeof(T), out v)) SetValue((T)v, false);
        }

        private void SetValue(T value, bool save)
        {
            T v = (T)ClampValue(value);
            bool changed = !Equals(_value, v);
            _value = v;
            if (changed)
            {
                EventHandler h = SettingChanged;
                if (h != null) h(this, EventArgs.Empty);
            }
            if (save && ConfigFile.SaveOnConfigSet) ConfigFile.Save();
        }
    }

    /// <summary>Text form of setting values: invariant culture, enums by name.</summary>
    internal static class ConfigValue
    {
        public static string ToText(object value, Type type)
        {
            if (value == null) return string.Empty;
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (type == typeof(float)) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (type == typeof(double)) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (type.IsEnum) return value.ToString();
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            text = (text ?? string.Empty).Trim();
            try
            {
                if (type == typeof(string)) { value = text; return true; }
                if (type.IsEnum)
                {
                    if (text.Length == 0) return false;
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
                if (type == typeof(int))
                {
                    int i;
                    if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return false;
                    value = i;
                    return true;
                }
                value = System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                // Any parse failure keeps the current value.
                value = null;
                return false;
            }
        }

        public static object Convert(object value, Type type)
        {
            if (value == null) throw new ArgumentNullException("value");
            if (type.IsInstanceOfType(value)) return value;
            var s = value as string;
            if (s != null)
            {
                object parsed;
                if (TryParse(s, type, out parsed)) return parsed;
                throw new FormatException("Cannot read '" + s + "' as " + type.Name + ".");
            }
            if (type.IsEnum)
                return Enum.ToObject(type, System.Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

// Stand-in for BepInEx's BepInEx.Configuration: ConfigFile (a .cfg file of [Section] / Key = value lines),
// ConfigEntry<T>, ConfigDefinition, ConfigDescription, AcceptableValueBase and AcceptableValueRange<T>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            if (minValue.CompareTo(maxValue) > 0) throw new ArgumentException("minValue must be lower than maxValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override string ToDescriptionString() =>
            $"# Acceptable value range: From {ConfigFile.Write(MinValue)} to {ConfigFile.Write(MaxValue)}";
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile Owner;
        public ConfigDefinition Definition { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public abstract Type SettingType { get; }
        public object DefaultValue { get; internal set; }
        public abstract object BoxedValue { get; set; }
        public string GetSerializedValue() => ConfigFile.Write(BoxedValue);

        // Text that doesn't parse leaves the value as it is.
        public void SetSerializedValue(string text)
        {
            if (ConfigFile.TryRead(text, SettingType, out object value)) BoxedValue = value;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        internal ConfigEntry() { }
        public override Type SettingType => typeof(T);
        public override object BoxedValue { get => Value; set => Value = (T)value; }

        // Setting it clamps to the acceptable values and saves the file.
        public T Value
        {
            get => _value;
            set
            {
                AcceptableValueBase range = Description?.AcceptableValues;
                _value = range == null ? value : (T)range.Clamp(value);
                Owner?.Save();
            }
        }
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly List<(string Section, string Key, string Value)> _read = new List<(string, string, string)>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            ReadFile();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Any type is accepted here and read through Convert.ChangeType, while BepInEx's Bind
        /// throws for a type its TomlTypeConverter has no converter for.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntryBase old = Find(section, key);
            if (old != null)
                return old as ConfigEntry<T> ?? throw new ArgumentException($"{section}.{key} is bound as {old.SettingType.Name}");
            var entry = new ConfigEntry<T>
            {
                Definition = new ConfigDefinition(section, key),
                DefaultValue = defaultValue,
                Description = configDescription ?? new ConfigDescription("")
            };
            entry.Value = defaultValue; // clamps; Owner not set yet, so no save
            string text = FileValue(section, key);
            if (text != null) entry.SetSerializedValue(text);
            entry.Owner = this;
            _entries.Add(entry);
            Save();
            return entry;
        }

        // Every bound entry, and the file's values for keys not bound, sections in bind order.
        public void Save()
        {
            var sb = new StringBuilder();
            foreach (string section in _entries.Select(e => e.Definition.Section).Concat(_read.Select(r => r.Section)).Distinct())
            {
                sb.Append($"[{section}]\n\n");
                foreach (ConfigEntryBase e in _entries.Where(e => e.Definition.Section == section))
                {
                    if (e.Description.Description.Length > 0)
                        sb.Append("## " + e.Description.Description.Replace("\r", "").Replace("\n", "\n## ") + "\n");
                    sb.Append($"# Setting type: {e.SettingType.Name}\n# Default value: {Write(e.DefaultValue)}\n");
                    if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString() + "\n");
                    sb.Append($"{e.Definition.Key} = {e.GetSerializedValue()}\n\n");
                }
                foreach (var r in _read.Where(r => r.Section == section))
                    if (Find(section, r.Key) == null)
                        sb.Append($"{r.Key} = {r.Value}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        private void ReadFile()
        {
            if (!File.Exists(ConfigFilePath)) return;
            string section = null;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (section != null && eq > 0)
                {
                    string key = line.Substring(0, eq).Trim();
                    _read.RemoveAll(r => r.Section == section && r.Key == key);
                    _read.Add((section, key, line.Substring(eq + 1).Trim()));
                }
            }
        }

        private ConfigEntryBase Find(string section, string key) =>
            _entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);

        private string FileValue(string section, string key) =>
            _read.FirstOrDefault(r => r.Section == section && r.Key == key).Value;

        internal static string Write(object value) =>
            value is bool b ? (b ? "true" : "false")
            : value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
            : value is double d ? d.ToString("R", CultureInfo.InvariantCulture)
            : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static bool TryRead(string text, Type type, out object value)
        {
            value = null;
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, inv, out float f)) value = f;
            else if (type == typeof(double) && double.TryParse(text, NumberStyles.Float, inv, out double d)) value = d;
            else if (type == typeof(float) || type == typeof(double)) return false;
            else if (type.IsEnum && Enum.TryParse(type, text, true, out object en)) value = en;
            else if (!type.IsEnum)
                try { value = Convert.ChangeType(text, type, inv); } catch (Exception) { }
            return value != null;
        }
    }
}

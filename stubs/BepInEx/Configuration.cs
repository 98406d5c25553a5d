// Small working replacement for BepInEx's settings: ConfigFile, ConfigEntry, ConfigDescription and
// AcceptableValueRange. The file is really read when it is made and written after each Bind and each change,
// in BepInEx's plain format (plain stand-in: no reload on file change, no SettingChanged; see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    /// <summary>
    /// One plugin's settings file. Values written in the file are taken when their setting is bound; every bound
    /// setting is written back, with its description, type, default and range, after each Bind.
    /// </summary>
    public class ConfigFile
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        private readonly BepInPlugin _owner;
        private readonly Dictionary<(string section, string key), ConfigEntryBase> _entries =
            new Dictionary<(string section, string key), ConfigEntryBase>();
        // Values read from the file whose settings are not bound yet; kept in the file until they are.
        private readonly Dictionary<(string section, string key), string> _unbound =
            new Dictionary<(string section, string key), string>();

        public ConfigFile(string configPath, BepInPlugin owner)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = owner;
            if (File.Exists(ConfigFilePath))
            {
                Read();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!ConfigValues.CanConvert(typeof(T)))
            {
                throw new ArgumentException($"Settings of type {typeof(T).Name} cannot be written to a settings file.");
            }
            if (_entries.TryGetValue((section, key), out ConfigEntryBase bound))
            {
                if (bound is ConfigEntry<T> same) { return same; }
                throw new InvalidOperationException($"The setting [{section}] {key} is already bound as {bound.SettingType.Name}.");
            }
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            if (_unbound.TryGetValue((section, key), out string text))
            {
                _unbound.Remove((section, key));
                try { entry.SetFromText(text); }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
                {
                    Log.LogWarning($"The value \"{text}\" of [{section}] {key} could not be read ({e.Message}); the default is used.");
                }
            }
            _entries.Add((section, key), entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Writes every setting, bound or only read from the file, grouped by section, sections and keys in order.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            if (_owner != null)
            {
                text.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
                text.AppendLine($"## Plugin GUID: {_owner.GUID}");
                text.AppendLine();
            }
            var sections = _entries.Keys.Select(k => k.section).Concat(_unbound.Keys.Select(k => k.section))
                .Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.AppendLine($"[{section}]");
                text.AppendLine();
                foreach (ConfigEntryBase entry in _entries.Values.Where(e => e.Section == section)
                    .OrderBy(e => e.Key, StringComparer.Ordinal))
                {
                    if (entry.Description.Description.Length > 0)
                    {
                        foreach (string line in entry.Description.Description.Replace("\r", "").Split('\n'))
                        {
                            text.AppendLine("## " + line);
                        }
                    }
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + ConfigValues.Write(entry.DefaultValue));
                    if (entry.Description.AcceptableValues != null)
                    {
                        text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    }
                    text.AppendLine($"{entry.Key} = {ConfigValues.Write(entry.BoxedValue)}");
                    text.AppendLine();
                }
                foreach (var unbound in _unbound.Where(u => u.Key.section == section)
                    .OrderBy(u => u.Key.key, StringComparer.Ordinal))
                {
                    text.AppendLine($"{unbound.Key.key} = {unbound.Value}");
                    text.AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) { continue; }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0) { continue; }
                _unbound[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }
    }

    /// <summary>
    /// A setting's bound place in the file, untyped, as the file writer sees it.
    /// </summary>
    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile configFile, string section, string key, Type settingType,
            object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        internal ConfigFile ConfigFile { get; }
        internal string Section { get; }
        internal string Key { get; }
        internal Type SettingType { get; }
        internal object DefaultValue { get; }
        internal ConfigDescription Description { get; }
        internal abstract object BoxedValue { get; }
    }

    /// <summary>
    /// A bound setting. Its value is kept inside the acceptable range; setting it saves the file.
    /// </summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, typeof(T), defaultValue, description)
        {
            _value = Clamp(defaultValue);
        }

        public T Value
        {
            get => _value;
            set
            {
                _value = Clamp(value);
                ConfigFile.Save();
            }
        }

        internal override object BoxedValue => _value;

        internal void SetFromText(string text)
        {
            _value = Clamp((T)ConfigValues.Parse(text, typeof(T)));
        }

        private T Clamp(T value)
        {
            return Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }
    }

    /// <summary>
    /// What a setting is for, written above it in the file, and the values it may take.
    /// </summary>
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

    /// <summary>
    /// The values a setting may take.
    /// </summary>
    public abstract class AcceptableValueBase
    {
        /// <summary>The nearest acceptable value to the one given.</summary>
        public abstract object Clamp(object value);

        /// <summary>The comment line written above the setting in the file.</summary>
        public abstract string ToDescriptionString();
    }

    /// <summary>
    /// Values from MinValue to MaxValue, both included; others are clamped to the nearer end.
    /// </summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            if (maxValue.CompareTo(minValue) < 0)
            {
                throw new ArgumentException($"The range's maximum {maxValue} is below its minimum {minValue}.");
            }
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            var typed = (T)value;
            if (MinValue.CompareTo(typed) > 0) { return MinValue; }
            if (MaxValue.CompareTo(typed) < 0) { return MaxValue; }
            return typed;
        }

        public override string ToDescriptionString()
        {
            return $"# Acceptable value range: From {ConfigValues.Write(MinValue)} to {ConfigValues.Write(MaxValue)}";
        }
    }

    /// <summary>
    /// How values are written to and read from the file: numbers in the invariant culture, booleans as true/false,
    /// strings with backslash escapes for backslashes and line breaks.
    /// </summary>
    internal static class ConfigValues
    {
        public static bool CanConvert(Type type)
        {
            return type == typeof(string) || type.IsPrimitive || type == typeof(decimal);
        }

        public static string Write(object value)
        {
            switch (value)
            {
                case null: return "";
                case bool flag: return flag ? "true" : "false";
                case string text: return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static object Parse(string text, Type type)
        {
            if (type == typeof(string)) { return Unescape(text); }
            if (type == typeof(bool)) { return bool.Parse(text); }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string Unescape(string text)
        {
            var plain = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    plain.Append(c);
                    continue;
                }
                char next = text[++i];
                plain.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next);
            }
            return plain.ToString();
        }
    }
}

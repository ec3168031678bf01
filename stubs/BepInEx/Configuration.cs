// Stand-in for BepInEx's configuration: a ConfigFile that reads and writes its real file, one
// "Key = value" line per entry under "[Section]" headers; Bind returns the saved value when the
// file holds one, else the default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration {
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition> {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition o) => o != null && Section == o.Section && Key == o.Key;
        public override bool Equals(object o) => Equals(o as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public abstract class AcceptableValueBase {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T> {
        public T[] AcceptableValues { get; }
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
        public override object Clamp(object value) => value is T t && AcceptableValues.Contains(t) ? t : AcceptableValues[0];
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
    }

    public class ConfigDescription {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        /// <summary>
        /// The tags are dropped here, while BepInEx keeps them on the description.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase {
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }
        protected ConfigEntryBase(ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description) {
            Definition = definition; SettingType = type; DefaultValue = defaultValue; Description = description;
        }
        internal string Serialize() => BoxedValue is bool b ? (b ? "true" : "false") : Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);
        internal void Deserialize(string text) {
            // Converts with Convert.ChangeType where BepInEx uses its TOML type converter. A
            // FormatException leaves the current value in place.
            try { BoxedValue = Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture); } catch (FormatException) { }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase {
        private T value;
        public event EventHandler SettingChanged;
        internal ConfigEntry(ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(definition, typeof(T), defaultValue, description) { value = defaultValue; }
        public T Value {
            get => value;
            set {
                T clamped = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                if (Equals(this.value, clamped)) return;
                this.value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> saved = new Dictionary<ConfigDefinition, string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit) {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            if (saveOnInit) Save();
        }

        public ICollection<ConfigDefinition> Keys => entries.Keys.ToList();
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) {
            var def = new ConfigDefinition(section, key);
            if (entries.TryGetValue(def, out ConfigEntryBase existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(def, defaultValue, configDescription);
            if (saved.TryGetValue(def, out string text)) entry.Deserialize(text);
            entries[def] = entry;
            // Only saves the file. BepInEx's ConfigFile also raises its own SettingChanged event
            // for each change.
            entry.SettingChanged += (sender, args) => { if (SaveOnConfigSet) Save(); };
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Reload() {
            saved.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath)) {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) saved[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            foreach (var e in entries) if (saved.TryGetValue(e.Key, out string text)) e.Value.Deserialize(text);
        }

        /// <summary>
        /// Writes only section headers, description and acceptable-value lines, and "Key = value"
        /// lines. BepInEx also writes a plug-in header and the setting type and default value for
        /// each entry.
        /// </summary>
        public void Save() {
            foreach (var e in entries) saved[e.Key] = e.Value.Serialize();
            var sb = new StringBuilder();
            // Entries that are in the file but not bound are kept in saved, so they are written
            // back too.
            foreach (var group in saved.GroupBy(kv => kv.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal)) {
                sb.Append('[').Append(group.Key).AppendLine("]").AppendLine();
                foreach (var kv in group) {
                    if (entries.TryGetValue(kv.Key, out var entry) && entry.Description != null) {
                        sb.Append("## ").AppendLine(entry.Description.Description);
                        if (entry.Description.AcceptableValues != null) sb.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    }
                    sb.Append(kv.Key.Key).Append(" = ").AppendLine(kv.Value).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}

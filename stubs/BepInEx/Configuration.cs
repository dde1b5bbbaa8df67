// Stand-in for BepInEx.Configuration: a .cfg file of [Section] / key = value lines that is read when opened and
// written back when an entry is bound or set, so a user can rebind a setting by editing the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Section and key are taken as given, unlike BepInEx, which throws ArgumentException when
        /// either holds characters such as '=' or a line break.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
    }

    public class ConfigDescription
    {
        /// <summary>
        /// Only the text is kept, with no acceptable-value range and no tags, both of which
        /// BepInEx's ConfigDescription also carries.
        /// </summary>
        public ConfigDescription(string description)
        {
            Description = description ?? "";
        }

        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        internal string GetSerializedValue() => ConfigFile.Write(BoxedValue);

        internal void SetSerializedValue(string text)
        {
            if (ConfigFile.TryRead(text, SettingType, out object value))
            {
                BoxedValue = value;
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            // No SettingChanged event is raised and no acceptable-value clamp is applied, unlike
            // BepInEx; a change here only saves the file.
            set
            {
                if (Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                if (ConfigFile.SaveOnConfigSet)
                {
                    ConfigFile.Save();
                }
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file whose setting nobody has bound yet; they are applied when it is bound.
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            Reload();
            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            // T is not checked for a converter, unlike BepInEx, which throws ArgumentException at
            // bind time for a type it cannot convert; here such a type only fails later, when a
            // file value is read.
            if (entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries[configDefinition] = entry;
            if (orphans.TryGetValue(configDefinition, out string text))
            {
                orphans.Remove(configDefinition);
                entry.SetSerializedValue(text);
            }
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        private void Reload()
        {
            if (!File.Exists(ConfigFilePath))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int split = line.IndexOf('=');
                if (split < 0)
                {
                    continue;
                }
                ConfigDefinition definition = new ConfigDefinition(section, line.Substring(0, split).Trim());
                string text = line.Substring(split + 1).Trim();
                if (entries.TryGetValue(definition, out ConfigEntryBase entry))
                {
                    entry.SetSerializedValue(text);
                }
                else
                {
                    orphans[definition] = text;
                }
            }
        }

        public void Save()
        {
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            StringBuilder text = new StringBuilder();
            IEnumerable<(string section, string key, string value, ConfigEntryBase entry)> lines = entries.Values
                .Select(e => (e.Definition.Section, e.Definition.Key, e.GetSerializedValue(), e))
                .Concat(orphans.Select(o => (o.Key.Section, o.Key.Key, o.Value, (ConfigEntryBase)null)));
            foreach (IGrouping<string, (string section, string key, string value, ConfigEntryBase entry)> group in lines.GroupBy(l => l.section).OrderBy(g => g.Key))
            {
                text.AppendLine("[" + group.Key + "]").AppendLine();
                foreach ((string section, string key, string value, ConfigEntryBase entry) line in group)
                {
                    if (line.entry != null)
                    {
                        if (line.entry.Description.Description.Length > 0)
                        {
                            text.AppendLine("## " + line.entry.Description.Description.Replace("\n", "\n## "));
                        }
                        text.AppendLine("# Setting type: " + line.entry.SettingType.Name);
                        text.AppendLine("# Default value: " + Write(line.entry.DefaultValue));
                    }
                    text.AppendLine(line.key + " = " + line.value).AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal static string Write(object value)
        {
            if (value is IFormattable formattable)
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            return value?.ToString() ?? "";
        }

        internal static bool TryRead(string text, Type type, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string))
                {
                    value = text;
                }
                else if (type == typeof(KeyboardShortcut))
                {
                    value = KeyboardShortcut.Deserialize(text);
                }
                else if (type.IsEnum)
                {
                    value = Enum.Parse(type, text, true);
                }
                else
                {
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
            {
                Console.WriteLine("[Warning:   BepInEx] Config value \"" + text + "\" is not a " + type.Name + "; the default is kept");
                return false;
            }
        }
    }

    /// <summary>
    /// There is no IsDown, IsPressed or IsUp here, unlike BepInEx's KeyboardShortcut, which tests
    /// its keys against Unity's input.
    /// </summary>
    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        private readonly KeyCode[] modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            this.modifiers = modifiers ?? new KeyCode[0];
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => modifiers ?? Enumerable.Empty<KeyCode>();

        // Modifiers first and the main key last, joined by " + ", e.g. "LeftControl + X".
        public override string ToString()
        {
            return MainKey == KeyCode.None ? "Not set" : string.Join(" + ", Modifiers.Append(MainKey));
        }

        public static KeyboardShortcut Deserialize(string text)
        {
            // A part that names no KeyCode throws ArgumentException here, where BepInEx logs an
            // error and returns Empty; TryRead catches the exception and keeps the default.
            KeyCode[] keys = text.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => part.Length > 0 && part != "Not set")
                .Select(part => (KeyCode)Enum.Parse(typeof(KeyCode), part, true))
                .ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());
        }
    }
}

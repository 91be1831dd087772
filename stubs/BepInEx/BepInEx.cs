// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Bootstrap, BepInEx.Configuration, BepInEx.Logging).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        /// <summary>
        /// Kept as the string given in this stub; BepInEx parses it into a System.Version.
        /// </summary>
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the game's folder, here the working directory.</summary>
        public static string ConfigPath => Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }

    /// <summary>A plug-in: its Config and Logger are there by the time its Awake runs.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static GameObject ManagerObject { get; private set; }

        /// <summary>Stand-in only: adds every plug-in class of the assembly to the one manager object, as the loader does at start.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            if (ManagerObject == null) ManagerObject = new GameObject("BepInEx_Manager");
            return assembly.GetTypes()
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null)
                .Select(t => (BaseUnityPlugin)ManagerObject.AddComponent(t)).ToList();
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }
        public void LogInfo(object data) => System.Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogWarning(object data) => System.Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A plug-in's settings file: [Section] headers, then Key = Value lines.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _fromFile = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.IndexOf('=') is var eq and > 0)
                    _fromFile[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (_fromFile.TryGetValue((section, key), out var text)) entry.SetSerializedValue(text);
            // Binding the same section and key again adds a second entry here, which is then
            // written twice on save; BepInEx returns the entry already bound.
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            // Only bound entries are written, so keys read from the file that no plug-in has bound
            // yet drop out of it; BepInEx keeps such orphaned entries and writes them back.
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                sb.Append('[').Append(group.Key).Append("]\n");
                foreach (var e in group)
                {
                    sb.Append("\n## ").Append(e.Description.Description).Append('\n');
                    sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                    sb.Append("# Default value: ").Append(ConfigEntryBase.Write(e.DefaultValue)).Append('\n');
                    if (e.Description.AcceptableValues is { } range) sb.Append("# ").Append(range.ToDescriptionString()).Append('\n');
                    sb.Append(e.Key).Append(" = ").Append(e.GetSerializedValue()).Append('\n');
                }
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, Type type, object defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Write(BoxedValue);

        /// <summary>Takes a value as written in the file; one that doesn't read as the setting's type leaves it as it was.</summary>
        public void SetSerializedValue(string text)
        {
            // A text that can't be read is ignored silently in this stub; BepInEx also logs a
            // warning naming the setting.
            try
            {
                BoxedValue = SettingType == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text)
                    : SettingType == typeof(string) ? text
                    : Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or ArgumentException or OverflowException) { }
        }

        internal static string Write(object value) => value switch
        {
            bool b => b ? "true" : "false",
            KeyboardShortcut k => k.Serialize(),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, typeof(T), defaultValue, description) => Value = defaultValue;

        /// <summary>Held within the setting's acceptable range.</summary>
        public T Value
        {
            get => _value;
            // Setting Value here only stores the clamped value; in BepInEx a change also raises
            // SettingChanged and, with SaveOnConfigSet on as by default, saves the file.
            set => _value = Description.AcceptableValues is { } range ? (T)range.Clamp(value) : value;
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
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
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// This stub doesn't check that the minimum lies below the maximum; BepInEx throws an
        /// ArgumentException when it doesn't.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
            => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() => $"Acceptable value range: From {ConfigEntryBase.Write(MinValue)} to {ConfigEntryBase.Write(MaxValue)}";
    }

    /// <summary>A key with the modifiers that must be held with it, written like "H" or "H + LeftShift".</summary>
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) => _keys = new[] { mainKey }.Concat(modifiers).ToArray();

        public KeyCode MainKey => _keys is { Length: > 0 } ? _keys[0] : KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => _keys?.Skip(1) ?? Enumerable.Empty<KeyCode>();

        public string Serialize() => string.Join(" + ", _keys ?? new[] { KeyCode.None });

        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}

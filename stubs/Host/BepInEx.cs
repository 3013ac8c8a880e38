// Stand-in for BepInEx 6 (core and Unity.IL2CPP), the loader that runs this plug-in inside the
// game. It holds only what the plug-in, the example and the tests call; the settings stay in
// memory, where BepInEx keeps them in a .cfg file.

using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _sourceName;
        public ManualLogSource(string sourceName) => _sourceName = sourceName;
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        private T _value;
        internal ConfigEntry(T value) => _value = value;
        public event EventHandler SettingChanged;

        /// <summary>Raises SettingChanged only when the value changes.</summary>
        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), object> _entries = new();

        /// <summary>A setting bound before keeps its value.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!TryGetEntry(section, key, out ConfigEntry<T> entry))
                _entries[(section, key)] = entry = new ConfigEntry<T>(defaultValue);
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = _entries.GetValueOrDefault((section, key)) as ConfigEntry<T>;
            return entry != null;
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        /// <summary>The log is named after the plug-in's BepInPlugin attribute, as in BepInEx.</summary>
        protected BasePlugin() => Log = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; } = new();
        public abstract void Load();

        public T AddComponent<T>() where T : MonoBehaviour => new GameObject(typeof(T).Name).AddComponent<T>();
    }
}

// Stand-in for BepInEx, the mod loader: plug-in base class, settings from the .cfg file, logging.
#pragma warning disable CS9113
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID => guid;
        public string Name => name;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile(string path)
    {
        private readonly string[] lines = File.Exists(path) ? File.ReadAllLines(path) : [];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, (ConfigDescription)null);

        /// <summary>
        /// Unlike BepInEx, which saves bound entries to the file and clamps values to an
        /// AcceptableValueRange, this stub only reads the lines loaded at construction and ignores
        /// the description.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            string current = null, text = null;
            foreach (var line in lines)
                if (line.Trim().StartsWith("[")) current = line.Trim();
                else if (current == $"[{section}]" && line.Split('=', 2) is [var name, var value] && name.Trim() == key)
                    text = value.Trim();
            return new ConfigEntry<T>
            {
                Value = text == null ? defaultValue : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
            };
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigDescription(string description, object acceptableValues);

    public class AcceptableValueRange<T>(T minValue, T maxValue);
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
    }
}

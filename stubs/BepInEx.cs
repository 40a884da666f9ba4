// Stand-in for BepInEx 6 (IL2CPP): the plugin attribute, BasePlugin with its log source and its config file.
using System.Globalization;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) => (GUID, Name) = (guid, name);
        public string GUID { get; }
        public string Name { get; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }
        public abstract void Load();
        public virtual bool Unload() => false;
    }
}

namespace BepInEx.Configuration
{
    // Reads "[Section]" and "Key = value" lines; "#" starts a comment line.
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
                else if (eq > 0 && !line.StartsWith('#')) _values[$"{section}.{line[..eq].Trim()}"] = line[(eq + 1)..].Trim();
            }
        }

        /// <summary>
        /// Bind only reads the file and converts the text with ChangeType; unlike BepInEx, it never
        /// writes the entry or its default back to the .cfg.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            new(_values.TryGetValue($"{section}.{key}", out string value)
                ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue);
    }

    public sealed class ConfigEntry<T>
    {
        public ConfigEntry(T value) => Value = value;
        public T Value { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _name;
        public ManualLogSource(string name) => _name = name;
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogDebug(object data) => Write("Debug", data);
        private void Write(string level, object data) => Console.WriteLine($"[{level}:{_name}] {data}");
    }
}

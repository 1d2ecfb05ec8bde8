// Stand-in for BepInEx (plain, but its config file is real: BepInEx/config/<GUID>.cfg), and HarmonyX's UnpatchSelf over Lib.Harmony.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx {
public class BepInPlugin(string guid, string name, string version) : Attribute { public string GUID = guid, Name = name; }
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency(string guid, BepInDependency.DependencyFlags flags) : Attribute { public enum DependencyFlags { HardDependency = 1 } }
public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour {
    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
    protected BaseUnityPlugin() {
        var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg")); Logger = new ManualLogSource(info.Name);
    }
}
}

namespace BepInEx.Logging {
public class ManualLogSource(string source) {
    public void LogInfo(object data) => Log("Info", data); public void LogWarning(object data) => Log("Warning", data); public void LogError(object data) => Log("Error", data);
    void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{source,10}] {data}");
}
}

namespace BepInEx.Configuration {
public class ConfigFile {
    readonly string path; readonly Dictionary<(string, string), string> written = new(); readonly List<(string section, string text)> entries = new();
    public ConfigFile(string path) {
        this.path = path; var section = "";
        if (File.Exists(path)) foreach (var line in File.ReadAllLines(path).Select(l => l.Trim())) {
            if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
            else if (!line.StartsWith("#") && line.IndexOf('=') is var i && i > 0) written[(section, line.Substring(0, i).Trim())] = line.Substring(i + 1).Trim();
        }
    }
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));
    // The value written in the file, held to its range, else the default; then the file is written anew with every entry bound.
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) {
        // Binding the same section and key twice makes a second entry and writes that key twice in
        // the file, whereas BepInEx hands back the entry already bound.
        var entry = new ConfigEntry<T> { Description = description, Value = defaultValue };
        if (written.TryGetValue((section, key), out var text)) try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); } catch (FormatException) { }
        entries.Add((section, $"\n## {description.Description}\n# Default value: {Format(defaultValue)}\n{description.AcceptableValues?.ToDescriptionString()}{key} = {Format(entry.Value)}\n"));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, string.Concat(entries.GroupBy(e => e.section).Select(g => $"[{g.Key}]\n{string.Concat(g.Select(e => e.text))}\n")));
        return entry;
    }
    static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
}
public sealed class ConfigEntry<T> {
    T value; internal ConfigDescription Description;
    /// <summary>
    /// Setting Value here only clamps and stores it, unlike BepInEx, where setting it also raises
    /// SettingChanged and, with SaveOnConfigSet on by default, writes the config file again.
    /// </summary>
    public T Value { get => value; set => this.value = Description.AcceptableValues is { } range ? (T)range.Clamp(value) : value; }
}
public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { public string Description = description; public AcceptableValueBase AcceptableValues = acceptableValues; }
public abstract class AcceptableValueBase { public abstract object Clamp(object value); public abstract string ToDescriptionString(); }
public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable {
    public T MinValue = minValue, MaxValue = maxValue;
    public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}\n";
}
}

namespace HarmonyLib { public static class HarmonyXExtensions { public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id); } }

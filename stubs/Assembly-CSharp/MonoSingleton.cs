// Stand-in for the game (ULTRAKILL): singletons and the local preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[Flags]
public enum SingletonFlags { None = 0, NoAutoInstance = 1, PersistAutoInstance = 2, DestroyDuplicates = 4 }

[AttributeUsage(AttributeTargets.Class)]
public class ConfigureSingleton : Attribute
{
    public SingletonFlags Flags { get; }
    public ConfigureSingleton(SingletonFlags flags) => Flags = flags;
}

public abstract class MonoSingleton : MonoBehaviour
{
}

public abstract class MonoSingleton<T> : MonoSingleton where T : MonoSingleton<T>
{
    private static T _instance;

    private static SingletonFlags Flags =>
        ((ConfigureSingleton)Attribute.GetCustomAttribute(typeof(T), typeof(ConfigureSingleton)))?.Flags ?? SingletonFlags.None;

    /// <summary>The live instance; else a new one, unless the type says NoAutoInstance.</summary>
    public static T Instance
    {
        get
        {
            if (_instance != null) return _instance;
            _instance = FindObjectOfType<T>(true);
            if (_instance != null || Flags.HasFlag(SingletonFlags.NoAutoInstance)) return _instance;
            _instance = new GameObject(typeof(T).Name).AddComponent<T>();
            if (Flags.HasFlag(SingletonFlags.PersistAutoInstance)) DontDestroyOnLoad(_instance.gameObject);
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        if (_instance != null && _instance != this && Flags.HasFlag(SingletonFlags.DestroyDuplicates))
        {
            Destroy(gameObject);
            return;
        }
        _instance = (T)this;
    }
}

/// <summary>Local preferences, kept as "key=value" lines in Preferences/Local.prefs of the game folder.</summary>
public class PrefsManager : MonoSingleton<PrefsManager>
{
    private static string FilePath => Path.Combine(Directory.GetParent(Application.dataPath).FullName, "Preferences", "Local.prefs");

    /// <summary>
    /// In this stub every get reads the whole file again; the game's PrefsManager keeps local
    /// preferences in memory and writes them to the Preferences folder.
    /// </summary>
    private static Dictionary<string, string> Read() => File.Exists(FilePath)
        ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1])
        : new Dictionary<string, string>();

    private static void Write(string key, string value)
    {
        Dictionary<string, string> prefs = Read();
        prefs[key] = value;
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllLines(FilePath, prefs.Select(p => $"{p.Key}={p.Value}"));
    }

    public float GetFloatLocal(string key, float fallback = 0f) =>
        Read().TryGetValue(key, out string v) ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : fallback;

    public void SetFloatLocal(string key, float value) => Write(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    public bool GetBoolLocal(string key, bool fallback = false) => Read().TryGetValue(key, out string v) ? bool.Parse(v) : fallback;
    public void SetBoolLocal(string key, bool value) => Write(key, value.ToString());
}

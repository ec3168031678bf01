// Stand-in for the BepInEx plug-in loader: the plug-in attributes, BaseUnityPlugin, Paths, and a
// Chainloader that starts plug-ins the way the loader does (finds [BepInPlugin] types in the
// assemblies it is given, records them in PluginInfos, adds each to a new GameObject so that
// Awake runs; Start follows on the first frame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute {
        public string ProcessName { get; }
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
    }

    public class PluginInfo {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Paths {
        /// <summary>The game's root folder; the host chooses it before the Chainloader starts.</summary>
        public static string GameRootPath { get; private set; }
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        /// <summary>
        /// BepInEx fills these paths from its preloader and has no such method. Here the host must
        /// call it before the Chainloader starts.
        /// </summary>
        public static void SetRoot(string root) {
            GameRootPath = Path.GetFullPath(root);
            Directory.CreateDirectory(PluginPath);
            Directory.CreateDirectory(ConfigPath);
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour {
        // The Chainloader sets this before it adds the component, as the loader does.
        [ThreadStatic] internal static PluginInfo Loading;
        protected BaseUnityPlugin() {
            Info = Loading;
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
        }
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap {
    public static class Chainloader {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Starts every plug-in found in the given assemblies, each on its own GameObject.</summary>
        public static void Start(IEnumerable<Assembly> assemblies) {
            foreach (Assembly asm in assemblies) {
                foreach (Type type in asm.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract)) {
                    var meta = type.GetCustomAttribute<BepInPlugin>();
                    if (meta == null || PluginInfos.ContainsKey(meta.GUID)) continue;
                    var info = new PluginInfo { Metadata = meta, Location = asm.Location };
                    PluginInfos[meta.GUID] = info;
                    var go = new GameObject("BepInEx_Manager " + meta.Name);
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    BaseUnityPlugin.Loading = info;
                    try { info.Instance = (BaseUnityPlugin)go.AddComponent(type); }
                    finally { BaseUnityPlugin.Loading = null; }
                }
            }
        }
    }
}

namespace BepInEx.Logging {
    public enum LogLevel { Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    public class ManualLogSource {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// Writes straight to the console, whereas BepInEx hands log events to its registered
        /// listeners.
        /// </summary>
        public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

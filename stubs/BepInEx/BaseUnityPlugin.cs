// Small working replacement for BepInEx's plugin base: BaseUnityPlugin, the BepInPlugin and BepInDependency
// attributes and Paths (plain stand-in: no loader; the host adds the plugin's component itself; see README).
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// The folders BepInEx works in. The stand-in's game folder is the current directory unless the host sets it.
    /// </summary>
    public static class Paths
    {
        public static string GameRootPath { get; set; } = Directory.GetCurrentDirectory();

        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }

    /// <summary>
    /// Names a plugin: its unique id, its display name and its version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    /// <summary>
    /// Another plugin this one needs. The stand-in loads no plugins, so it is only recorded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    /// <summary>
    /// The base of every plugin: made from its BepInPlugin attribute, with a log source named after the plugin and
    /// its own settings file, &lt;ConfigPath&gt;/&lt;GUID&gt;.cfg.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            if (info == null)
            {
                throw new InvalidOperationException($"{GetType().FullName} has no BepInPlugin attribute.");
            }
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), info);
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

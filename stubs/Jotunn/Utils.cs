// Small working replacement for Jotunn's utilities: AssetUtils (asset bundles from embedded resources) and the
// NetworkCompatibility attribute (recorded only: the stand-in has one peer, so there is nobody to compare with).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        /// <summary>
        /// Loads the asset bundle held in the embedded resource whose name ends with <paramref name="bundleName"/>: first
        /// in the calling assembly, then in every other loaded one. Null, with an error logged, when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AssetBundle LoadAssetBundleFromResources(string bundleName)
        {
            Assembly caller = Assembly.GetCallingAssembly();
            foreach (Assembly assembly in new[] { caller }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != caller && !a.IsDynamic)))
            {
                string resource = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(bundleName, StringComparison.Ordinal));
                if (resource == null) { continue; }
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                {
                    return AssetBundle.LoadFromStream(stream);
                }
            }
            Main.Log.LogError($"No embedded resource named {bundleName} was found, so the asset bundle could not be loaded.");
            return null;
        }
    }

    public enum CompatibilityLevel
    {
        NotEnforced,
        EveryoneMustHaveMod,
    }

    public enum VersionStrictness
    {
        None,
        Major,
        Minor,
        Patch,
    }

    /// <summary>
    /// Which peers must have the plugin, and how closely their versions must match.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}

// Stand-in for Unity's AssetBundle, reading the stand-in's placeholder format (plain stand-in: no engine, nothing is drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The placeholder format: one prefab name a line (blank lines and lines starting with '#' skipped). Each name
    /// becomes a blank box model prefab asset: a MeshFilter with a readable box mesh 0.05 x 0.05 x 1.6 m running along
    /// +z from the origin, and a MeshRenderer with one material on the "Standard" shader.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private readonly List<GameObject> m_prefabs = new List<GameObject>();

        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null) return null;
            var bundle = new AssetBundle { name = "bundle" };
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string prefab = line.Trim();
                    if (prefab.Length == 0 || prefab.StartsWith("#")) continue;
                    bundle.m_prefabs.Add(BoxModel(prefab));
                }
            }
            return bundle;
        }

        private static GameObject BoxModel(string name)
        {
            GameObject root = StandIn.NewPrefab(name);
            const float Half = 0.025f, Length = 1.6f;
            var mesh = new Mesh { name = name };
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = new Vector3((i & 1) == 0 ? -Half : Half, (i & 2) == 0 ? -Half : Half, (i & 4) == 0 ? 0f : Length);
            mesh.vertices = corners;
            root.AddComponent<MeshFilter>().sharedMesh = mesh;
            root.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
            return root;
        }

        public string[] GetAllAssetNames() => m_prefabs.Select(p => "assets/" + p.name.ToLowerInvariant() + ".prefab").ToArray();

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>By name, or by its asset path, ignoring case.</summary>
        private Object LoadAsset(string name, Type type)
        {
            GameObject prefab = m_prefabs.FirstOrDefault(p =>
                string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals("assets/" + p.name + ".prefab", name, StringComparison.OrdinalIgnoreCase));
            return prefab != null && type.IsInstanceOfType(prefab) ? prefab : null;
        }

    }
}

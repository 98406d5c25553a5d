// Stand-in for Unity's rendering types: Shader, Material, textures, Sprite, Mesh, renderers, LineRenderer, Light, Camera (plain stand-in: no engine, nothing is drawn; they hold what is set).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// These types only hold what they are given. A shader is a name kept in one dictionary, and
    /// property ids index one shared list of names. A renderer shares its materials until material
    /// is first read and then swaps in its own copies. A texture keeps its pixels until Apply with
    /// makeNoLongerReadable drops them.
    /// </summary>
    public enum ShadowCastingMode
    {
        Off,
        On,
    }

    public enum BlendMode
    {
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10,
    }
}

namespace UnityEngine
{
    /// <summary>A shader is only its name: one per name, made on first asking.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_byName = new Dictionary<string, Shader>();
        private static readonly List<string> s_properties = new List<string>();

        private Shader(string name)
        {
            this.name = name;
        }

        internal static IEnumerable<Shader> All => s_byName.Values.Where(s => s);

        public bool isSupported => true;

        /// <summary>
        /// Any non-empty name makes a shader here, where Unity's Shader.Find returns null for a
        /// shader it does not know.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_byName.TryGetValue(name, out Shader shader) || !shader)
                s_byName[name] = shader = new Shader(name);
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id = s_properties.IndexOf(name);
            if (id < 0)
            {
                s_properties.Add(name);
                id = s_properties.Count - 1;
            }
            return id;
        }

        internal static string PropertyName(int id) => s_properties[id];
    }

    /// <summary>Named float, colour, vector and texture properties, plus keywords; starts with _Color, _EmissionColor and _MainTex.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        private readonly List<string> m_keywords = new List<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader ? shader.name : "";
            m_colors["_Color"] = Color.white;
            m_colors["_EmissionColor"] = Color.black;
            m_textures["_MainTex"] = null;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_colors = new Dictionary<string, Color>(source.m_colors);
            m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
            m_textures = new Dictionary<string, Texture>(source.m_textures);
            m_keywords = new List<string>(source.m_keywords);
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = -1;

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public string[] shaderKeywords
        {
            get => m_keywords.ToArray();
            set
            {
                m_keywords.Clear();
                m_keywords.AddRange(value ?? new string[0]);
            }
        }

        public void EnableKeyword(string keyword)
        {
            if (!m_keywords.Contains(keyword)) m_keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);

        /// <summary>
        /// The answer depends only on what has been set plus the three starting properties, not on
        /// the shader as in Unity.
        /// </summary>
        public bool HasProperty(string name) =>
            m_floats.ContainsKey(name) || m_colors.ContainsKey(name) || m_vectors.ContainsKey(name) || m_textures.ContainsKey(name);

        public void SetFloat(string name, float value) => m_floats[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.PropertyName(nameID), value);
        public float GetFloat(string name) => m_floats.TryGetValue(name, out float v) ? v : 0f;

        public void SetColor(string name, Color value) => m_colors[name] = value;
        public Color GetColor(string name) => m_colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f);

        public void SetVector(string name, Vector4 value) => m_vectors[name] = value;

        public void SetTexture(string name, Texture value) => m_textures[name] = value;
        public Texture GetTexture(string name) => m_textures.TryGetValue(name, out Texture t) ? t : null;
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Pixels kept in memory until Apply makes the texture unreadable.</summary>
    public class Texture2D : Texture
    {
        private Color[] m_pixels;
        private bool m_readable = true;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The format and mipChain arguments are ignored, and every pixel is kept as a Color.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            m_pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            Readable();
            // Coordinates outside the texture are dropped here, where Unity clamps or repeats them
            // by the wrap mode.
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_pixels[y * width + x] = color;
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            Readable();
            if (makeNoLongerReadable)
            {
                m_readable = false;
                m_pixels = null;
            }
        }

        private void Readable()
        {
            if (!m_readable) throw new UnityException("Texture '" + name + "' is not readable.");
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message)
            : base(message)
        {
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        /// <summary>
        /// The texture, rect and pivot are ignored, so the sprite carries none of them, unlike
        /// Unity's.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    /// <summary>Vertices; its bounds follow them.</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];

        public Mesh()
        {
        }

        public bool isReadable { get; set; } = true;

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set
            {
                m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
                RecalculateBounds();
            }
        }

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(m_vertices);
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        private bool m_instanced;

        public bool enabled { get; set; } = true;

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        /// <summary>Nothing culls: visible while enabled and active.</summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set
            {
                if (m_materials.Length == 0) m_materials = new Material[1];
                else m_materials = (Material[])m_materials.Clone();
                m_materials[0] = value;
                m_instanced = false;
            }
        }

        /// <summary>A copy of the array: changes take effect only when it is written back.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set
            {
                m_materials = (Material[])(value ?? new Material[0]).Clone();
                m_instanced = false;
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first asking.</summary>
        public Material material
        {
            get
            {
                Instance();
                return m_materials.Length > 0 ? m_materials[0] : null;
            }
            set
            {
                sharedMaterial = value;
                m_instanced = true;
            }
        }

        private void Instance()
        {
            if (m_instanced) return;
            m_instanced = true;
            m_materials = m_materials.Select(m => m ? new Material(m) { name = m.name + " (Instance)" } : m).ToArray();
        }

        /// <summary>World bounds: the mesh's box for a mesh renderer, else a point at the object.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return Physics.WorldBox(mesh.bounds, transform.localToWorldMatrix);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public enum LineTextureMode
    {
        Stretch,
    }

    public enum LineAlignment
    {
        View,
    }

    public sealed class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_positions = new List<Vector3>();

        public bool useWorldSpace { get; set; } = true;
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public int numCornerVertices { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => m_positions.Count;
            set
            {
                while (m_positions.Count < value) m_positions.Add(Vector3.zero);
                if (m_positions.Count > value) m_positions.RemoveRange(value, m_positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
    }

    public enum LightType
    {
        Point = 2,
    }

    public enum LightShadows
    {
        None,
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera in the scene.</summary>
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));
    }
}

/*
 * Builds the staffs' particle effects at runtime. Materials are made lazily from textures
 * generated in code and a particle shader found on the game's effect prefabs or among loaded
 * shaders. Once that shader is found missing, every material request returns null and the effect
 * methods emit no particles. Glow and Trail attach looping systems to a parent, while Burst and
 * RisingLights place one-shot systems in the world that remove themselves. PlayGameEffect spawns a
 * local copy of a named game prefab, and GroundHeight and OnGround drop points onto solid ground.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Staffs
{
    /// <summary>
    /// The staffs' own effects: a few cached particle materials built on the game's 'Particles/Standard Unlit2'
    /// shader, and the particle systems drawn with them.
    /// </summary>
    internal static class Vfx
    {
        /// <summary>
        /// Tints the effect methods take. Shades and RisingLights pair each one with a lighter
        /// version nearer white, and each particle gets a random colour between the two.
        /// </summary>
        public static readonly Color Dark = new Color(0.62f, 0.22f, 1f);
        public static readonly Color Sickly = new Color(0.62f, 0.95f, 0.2f);
        public static readonly Color Warm = new Color(1f, 0.93f, 0.75f);
        public static readonly Color Purple = new Color(0.72f, 0.36f, 1f);
        public static readonly Color Green = new Color(0.35f, 1f, 0.42f);
        public static readonly Color Ice = new Color(0.6f, 0.9f, 1f);
        public static readonly Color Storm = new Color(0.72f, 0.85f, 1f);

        private const string ShaderName = "Particles/Standard Unlit2";

        /// <summary>
        /// _line and _dot cache built materials. _missing is set once the particle shader cannot be
        /// found, and from then on every material request returns null without searching again.
        /// </summary>
        private static Material _line;
        private static Material _dot;
        private static bool _missing;

        /// <summary>
        /// Adds a particle system drawn with the dot material as unshadowed billboards, with
        /// gravity off and no autoplay, for the caller to configure and start. It returns null,
        /// with main left at its default, when no material can be made, so callers must check
        /// before using main.
        /// </summary>
        private static ParticleSystem NewSystem(GameObject go, out ParticleSystem.MainModule main)
        {
            main = default;
            var material = Dot();
            if (material == null) return null;
            var system = go.AddComponent<ParticleSystem>();
            // Stopped and cleared first, since Unity does not let some settings, such as Burst's
            // duration, change while a system plays.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // The module is a handle onto the system, so settings the caller writes through main
            // after this returns still reach it.
            main = system.main;
            main.playOnAwake = false;
            main.gravityModifier = 0f;
            var render = go.GetComponent<ParticleSystemRenderer>();
            render.sharedMaterial = material;
            render.renderMode = ParticleSystemRenderMode.Billboard;
            render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            render.receiveShadows = false;
            return system;
        }

        /// <summary>
        /// Scales each particle's alpha over its life: 0 at birth, full from 25% to 55% of its
        /// life, and 0 at death. The colour keys are white, so only alpha changes. For a particle
        /// living 1 s, it is fully visible from 0.25 s to 0.55 s.
        /// </summary>
        private static void FadeOverLife(ParticleSystem system)
        {
            var fade = system.colorOverLifetime;
            fade.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(1f, 0.25f),
                    new GradientAlphaKey(1f, 0.55f),
                    new GradientAlphaKey(0f, 1f),
                });
            fade.color = new ParticleSystem.MinMaxGradient(gradient);
        }

        /// <summary>
        /// Gives a range from the colour itself to a version 55% of the way to white, both at the
        /// given alpha. For Warm (1, 0.93, 0.75), the bright end is (1, 0.9685, 0.8875).
        /// </summary>
        private static ParticleSystem.MinMaxGradient Shades(Color colour, float alpha)
        {
            var bright = new Color(Mathf.Lerp(colour.r, 1f, 0.55f), Mathf.Lerp(colour.g, 1f, 0.55f), Mathf.Lerp(colour.b, 1f, 0.55f), alpha);
            return new ParticleSystem.MinMaxGradient(new Color(colour.r, colour.g, colour.b, alpha), bright);
        }

        /// <summary>Small looping motes around the parent, kept in its local space.</summary>
        public static void Glow(Transform parent, Color colour, float size, float perSecond)
        {
            var go = new GameObject("glow");
            go.transform.SetParent(parent, false);
            ParticleSystem system = NewSystem(go, out var main);
            if (system == null) return;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.1f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0.12f * size);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
            main.startColor = Shades(colour, 0.7f);
            // Local space keeps the motes with the parent as it moves, unlike Trail.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            // Allows for the rate times the longest lifetime of 1.1 s, with spare room. perSecond
            // 16 gives ceil(22.4) + 8 = 31.
            main.maxParticles = Mathf.CeilToInt(perSecond * 1.4f) + 8;
            var emission = system.emission;
            emission.rateOverTime = perSecond;
            var shape = system.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = size * 0.12f;
            FadeOverLife(system);
            system.Play(true);
        }

        /// <summary>The streak a thrown orb leaves behind it, strung out in the world where it has been.</summary>
        public static void Trail(Transform parent, Color colour, float size)
        {
            var go = new GameObject("trail");
            go.transform.SetParent(parent, false);
            ParticleSystem system = NewSystem(go, out var main);
            if (system == null) return;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.8f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 1.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.25f, size * 0.6f);
            main.startColor = Shades(colour, 0.9f);
            // World space leaves each mote where it was emitted, so the streak forms behind the
            // moving parent.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // 80 per second for at most 0.8 s is 64 live motes, so 90 leaves room.
            main.maxParticles = 90;
            var emission = system.emission;
            emission.rateOverTime = 80f;
            var shape = system.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = size * 0.3f;
            FadeOverLife(system);
            system.Play(true);
        }

        /// <summary>A short, hard burst of motes at a point, cleaned up after a few seconds.</summary>
        public static void Burst(Vector3 at, Color colour, int count, float speed, float size)
        {
            var go = new GameObject("SkaStaffs_burst");
            go.transform.position = at;
            ParticleSystem system = NewSystem(go, out var main);
            // Unlike Glow and Trail, the object itself is removed when no material can be made.
            if (system == null)
            {
                UnityEngine.Object.Destroy(go);
                return;
            }
            main.loop = false;
            main.duration = 0.3f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.2f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.35f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.4f, size);
            main.startColor = Shades(colour, 0.95f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = count + 8;
            main.gravityModifier = 0.5f;
            var emission = system.emission;
            // A zero rate with one burst at time 0 emits exactly count motes at once, and the
            // maximum leaves 8 to spare.
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });
            var shape = system.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.15f;
            FadeOverLife(system);
            system.Play(true);
            // Removed after 2.5 s, past the 0.3 s duration plus the longest 1.2 s lifetime.
            UnityEngine.Object.Destroy(go, 2.5f);
        }

        /// <summary>A thin streak with a bright core and a soft edge, drawn additively.</summary>
        public static Material Line()
        {
            return Kept(ref _line, "SkaStaffs_line", LineTexture);
        }

        /// <summary>
        /// The round mote that NewSystem and RisingLights draw with, blended additively.
        /// </summary>
        public static Material Dot()
        {
            return Kept(ref _dot, "SkaStaffs_dot", DotTexture);
        }

        /// <summary>The round mote again, but alpha-blended so that it can fade out.</summary>
        public static Material Mist()
        {
            return Kept(ref _mist, "SkaStaffs_mist", DotTexture, fade: true);
        }

        /// <summary>A flame, drawn additively from <see cref="StaffMotes.FlameTexture"/>.</summary>
        public static Material Flame()
        {
            return Kept(ref _flame, "SkaStaffs_flame", StaffMotes.FlameTexture);
        }

        private static Material _mist, _flame;

        /// <summary>A cached material; one whose texture was lost gets a freshly built texture, and a missing one is made anew.</summary>
        private static Material Kept(ref Material material, string name, Func<Texture2D> texture, bool fade = false)
        {
            if (_missing) return null;
            // A destroyed Unity object tests false. A destroyed material is therefore made anew,
            // and one whose texture was lost gets a new one.
            if (material && material.mainTexture) return material;
            if (material)
                material.mainTexture = texture();
            else
                material = Make(name, texture(), fade);
            return material;
        }

        private static Material Make(string name, Texture2D texture, bool fade = false)
        {
            if (_missing) return null;
            var shader = ParticleShader();
            if (shader == null)
            {
                _missing = true;
                StaffsPlugin.Log.LogWarning($"The game's '{ShaderName}' shader was not found; the staffs' abilities work but their own effects are not drawn.");
                return null;
            }
            var material = new Material(shader)
            {
                name = name,
                hideFlags = HideFlags.DontUnloadUnusedAsset,
            };
            material.SetTexture("_MainTex", texture);
            // Additive materials get a tint of 2, which doubles the texture and particle colour;
            // fading ones use plain white.
            material.SetColor("_Color", fade ? Color.white : new Color(2f, 2f, 2f, 1f));
            material.SetFloat("_Mode", fade ? 2f : 4f);
            material.SetFloat("_ColorMode", 0f);
            material.SetFloat("_BlendOp", 0f);
            material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            // Additive, except for a fading material, which is blended by its alpha.
            material.SetFloat("_DstBlend", (float)(fade ? UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha : UnityEngine.Rendering.BlendMode.One));
            material.SetFloat("_ZWrite", 0f);
            material.SetFloat("_Cull", 0f);
            material.SetFloat("_LightingEnabled", 0f);
            material.SetFloat("_EmissionEnabled", 0f);
            material.SetFloat("_DistortionEnabled", 0f);
            material.SetFloat("_FlipbookMode", 0f);
            material.SetFloat("_SoftParticlesEnabled", 0f);
            material.SetFloat("_CameraFadingEnabled", 0f);
            material.SetVector("_ColorAddSubDiff", Vector4.zero);
            material.SetVector("_SoftParticleFadeParams", Vector4.zero);
            material.SetVector("_CameraFadeParams", new Vector4(0f, float.PositiveInfinity, 0f, 0f));
            // Any keywords the shader set are cleared first, so only _ALPHABLEND_ON is left
            // enabled, whichever blend the material uses.
            foreach (string keyword in material.shaderKeywords)
                material.DisableKeyword(keyword);
            material.EnableKeyword("_ALPHABLEND_ON");
            material.renderQueue = 3000;
            return material;
        }

        /// <summary>The particle shader, taken from one of the game's own effect prefabs, or else looked up by name
        /// among the loaded shaders.</summary>
        private static Shader ParticleShader()
        {
            // Prefabs are tried in this order. The first material using the named shader, on any
            // renderer including inactive children, wins.
            foreach (string name in new[] { "vfx_Potion_health_medium", "vfx_Potion_stamina_medium", "vfx_StaffShield", "vfx_GoblinShield", "vfx_Firework_Sparkler" })
            {
                var prefab = Jotunn.Managers.PrefabManager.Instance.GetPrefab(name);
                if (!prefab) continue;
                foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
                    foreach (var material in renderer.sharedMaterials)
                        if (material && material.shader && material.shader.name == ShaderName)
                        {
                            StaffsPlugin.Log.LogInfo($"Effects drawn with the game's '{ShaderName}' shader, taken from {name}.");
                            return material.shader;
                        }
            }
            StaffsPlugin.Log.LogWarning($"No game effect with the '{ShaderName}' shader was found; it is looked up by name, and may be another mod's copy.");
            // Otherwise any loaded shader of that name that the graphics device supports is used.
            // If there is none, Make treats the shader as missing.
            return Resources.FindObjectsOfTypeAll<Shader>().FirstOrDefault(s => s.name == ShaderName && s.isSupported);
        }

        /// <summary>A profile across a line: a bright core with a soft falloff to either side.</summary>
        private static Texture2D LineTexture()
        {
            // The texture is 2 texels along the line and 32 across it. r is a row's distance from
            // the centre, from 0 to 1. Rows with r under 0.28 add a linear core, and every row
            // adds a soft term of (1 − r)^2.2 × 0.55. In the middle row, r is 0.03125, so the core
            // is about 0.89, the soft term about 0.51, and alpha clamps to 1. At r = 0.5, only the
            // soft term is left, about 0.12.
            const int Across = 32;
            const int Along = 2;
            var texture = new Texture2D(Along, Across, TextureFormat.RGBA32, false)
            {
                name = "SkaStaffs_line",
                hideFlags = HideFlags.DontUnloadUnusedAsset,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };
            for (int y = 0; y < Across; y++)
            {
                float r = Mathf.Abs((y + 0.5f) / Across * 2f - 1f);
                float across = Mathf.Clamp01(1f - r / 0.28f);
                float soft = Mathf.Pow(Mathf.Clamp01(1f - r), 2.2f) * 0.55f;
                var colour = new Color(1f, 1f, 1f, Mathf.Clamp01(across + soft));
                texture.SetPixel(0, y, colour);
                texture.SetPixel(1, y, colour);
            }
            // Uploads without mipmaps and drops the CPU copy, so the pixels cannot be read or set
            // afterwards.
            texture.Apply(false, true);
            return texture;
        }

        /// <summary>A round mote fading toward its edge.</summary>
        private static Texture2D DotTexture()
        {
            const int Size = 32;
            var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
            {
                name = "SkaStaffs_dot",
                hideFlags = HideFlags.DontUnloadUnusedAsset,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    // Pixel centres map to −1..1 across the square, and alpha falls as (1 −
                    // r)^1.8. It reaches 0 at the inscribed circle, so the corners are clear. Next
                    // to the centre, r is about 0.044 and alpha about 0.92; at r = 0.5, alpha is
                    // about 0.29.
                    float px = (x + 0.5f) / Size * 2f - 1f;
                    float py = (y + 0.5f) / Size * 2f - 1f;
                    float r = Mathf.Sqrt(px * px + py * py);
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Pow(Mathf.Clamp01(1f - r), 1.8f)));
                }
            texture.Apply(false, true);
            return texture;
        }

        /// <summary>The height of solid ground under a point, or the point's own height where none is found.</summary>
        public static float GroundHeight(Vector3 at)
        {
            // Probes from 2 m above the point, so ground slightly above it is still found. With no
            // ZoneSystem or no hit, the point's own height is returned.
            return ZoneSystem.instance != null && ZoneSystem.instance.GetSolidHeight(at + Vector3.up * 2f, out float y, 1000)
                ? y
                : at.y;
        }

        public static Vector3 OnGround(Vector3 at)
        {
            return new Vector3(at.x, GroundHeight(at), at.z);
        }

        /// <summary>Effect names already reported as unknown, so a typo is reported once rather than once per cast.</summary>
        private static readonly System.Collections.Generic.HashSet<string> s_unknown = new System.Collections.Generic.HashSet<string>();

        /// <summary>Plays the first of the game's effects, from a comma-separated list of prefab names, that the game
        /// has; blanks and "none" are skipped and unknown names are reported once. The copy is removed after
        /// <paramref name="keepSeconds"/>.</summary>
        public static void PlayGameEffect(string names, Vector3 at, Quaternion rotation, float keepSeconds = 12f)
        {
            if (ZNetScene.instance == null || string.IsNullOrWhiteSpace(names)) return;
            // Only the first name the game knows plays. For "none, a, b", none is skipped, then a
            // plays if the game has it, else b.
            foreach (string piece in names.Split(','))
            {
                string name = piece.Trim();
                if (name.Length == 0 || string.Equals(name, "none", StringComparison.OrdinalIgnoreCase)) continue;
                GameObject prefab = ZNetScene.instance.GetPrefab(name);
                if (!prefab)
                {
                    if (s_unknown.Add(name))
                        StaffsPlugin.Log.LogInfo($"The game has no effect named '{name}'; it is skipped.");
                    continue;
                }
                // Instantiated without its network view registering, so the copy stays local.
                bool already = ZNetView.m_forceDisableInit;
                ZNetView.m_forceDisableInit = true;
                GameObject copy;
                try { copy = UnityEngine.Object.Instantiate(prefab, at, rotation); }
                finally { ZNetView.m_forceDisableInit = already; }
                UnityEngine.Object.Destroy(copy, keepSeconds);
                return;
            }
        }

        /// <summary>Motes rising from a ring on the ground for a while.</summary>
        public static void RisingLights(Vector3 centre, float radius, float seconds, Color colour, float perSecond)
        {
            // Builds its own system instead of calling NewSystem, and checks the material before
            // creating any object.
            var material = Dot();
            if (material == null) return;
            var go = new GameObject("SkaStaffs_rising");
            go.transform.position = centre + Vector3.up * 0.1f;
            // Turned −90° about x so the circle emitter lies flat. Start speed is zero, so the
            // velocity set below is what carries the motes up.
            go.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
            var system = go.AddComponent<ParticleSystem>();
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = system.main;
            main.duration = seconds;
            main.loop = false;
            main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.6f, 2.8f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.08f, 0.26f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(colour.r, colour.g, colour.b, 0.9f),
                new Color(Mathf.Lerp(colour.r, 1f, 0.5f), Mathf.Lerp(colour.g, 1f, 0.5f), Mathf.Lerp(colour.b, 1f, 0.5f), 0.9f));
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // Allows for the rate times the longest 2.8 s lifetime, with spare room. perSecond 50
            // gives 160 + 16 = 176.
            main.maxParticles = Mathf.CeilToInt(perSecond * 3.2f) + 16;
            // They float the whole way up rather than falling.
            main.gravityModifier = 0f;
            var emission = system.emission;
            emission.enabled = true;
            emission.rateOverTime = perSecond;
            var shape = system.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = radius;
            // Emission fills the whole disc, not just its rim.
            shape.radiusThickness = 1f;
            // A straight rise, within a few degrees of vertical.
            var velocity = system.velocityOverLifetime;
            velocity.enabled = true;
            velocity.space = ParticleSystemSimulationSpace.World;
            velocity.x = new ParticleSystem.MinMaxCurve(-0.12f, 0.12f);
            velocity.y = new ParticleSystem.MinMaxCurve(0.6f, 1.5f);
            velocity.z = new ParticleSystem.MinMaxCurve(-0.12f, 0.12f);
            var fade = system.colorOverLifetime;
            fade.enabled = true;
            var gradient = new Gradient();
            // Fades in faster than FadeOverLife and stays full from 20% to 60% of life.
            gradient.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(1f, 0.2f),
                    new GradientAlphaKey(1f, 0.6f),
                    new GradientAlphaKey(0f, 1f),
                });
            fade.color = new ParticleSystem.MinMaxGradient(gradient);
            var render = go.GetComponent<ParticleSystemRenderer>();
            render.sharedMaterial = material;
            render.renderMode = ParticleSystemRenderMode.Billboard;
            render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            render.receiveShadows = false;
            system.Play(true);
            // Removal waits past the emitting time plus the longest lifetime. Beacon's 1.2 s gives
            // 4.7 s, beyond 1.2 + 2.8 = 4.0 s.
            UnityEngine.Object.Destroy(go, seconds + 3.5f);
        }
    }
}

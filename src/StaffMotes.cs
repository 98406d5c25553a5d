using UnityEngine;

namespace Staffs
{
    /// <summary>
    ///   The particle effects a staff's head can be given: mist, glow motes, rising motes
    ///   and fire, each built from a <see cref="MoteShape"/>.
    /// </summary>
    internal static class StaffMotes
    {
        /// <summary>
        ///   The built-in shapes. Each centre lies along the staff from the hand.
        /// </summary>
        public static readonly MoteShape StoneMist = new MoteShape
        {
            Kind = MoteKind.Mist, Centre = new Vector3(0f, 0f, 0.95f), Radius = 0.18f, Height = 0.1f,
            Rate = 9f, SizeMin = 0.24f, SizeMax = 0.42f, Life = 2.6f,
            ColourA = new Color(1f, 0.86f, 0.32f, 0.36f), ColourB = new Color(1f, 0.74f, 0.18f, 0.30f)
        };
        public static readonly MoteShape GolemFrost = new MoteShape
        {
            Kind = MoteKind.Mist, Centre = new Vector3(0f, 0f, 0.88f), Radius = 0.22f, Height = -0.12f,
            Rate = 10f, SizeMin = 0.26f, SizeMax = 0.46f, Life = 2.8f,
            // A negative height lets the frost sink off the head.
            ColourA = new Color(0.62f, 0.85f, 1f, 0.34f), ColourB = new Color(0.82f, 0.94f, 1f, 0.28f)
        };
        /// <summary>
        /// Build never reads Height for the Glow kind, so none is given.
        /// </summary>
        public static readonly MoteShape SunGlow = new MoteShape
        {
            Kind = MoteKind.Glow, Centre = new Vector3(0f, 0f, 0.96f), Radius = 0.015f,
            Rate = 14f, SizeMin = 0.30f, SizeMax = 0.42f, Life = 0.9f,
            ColourA = new Color(1f, 0.8f, 0.25f, 0.2f), ColourB = new Color(1f, 0.92f, 0.55f, 0.2f)
        };

        /// <summary>
        /// Slots: ceil(1.7 × 3 × 1.3) + 4 = 11.
        /// </summary>
        public static readonly MoteShape IllnessMotes = new MoteShape
        {
            Kind = MoteKind.Rise, Centre = new Vector3(0f, 0f, 0.95f), Radius = 0.17f, Height = 0.35f,
            Rate = 1.7f, SizeMin = 0.025f, SizeMax = 0.045f, Life = 3f,
            ColourA = new Color(0.72f, 0.36f, 1f, 1f), ColourB = new Color(0.88f, 0.6f, 1f, 1f)
        };

        // The two flames. A fire's colours are the two ends of its colour ramp.
        public static readonly MoteShape DemonFire = new MoteShape
        {
            Kind = MoteKind.Fire, Centre = new Vector3(0f, 0f, 1f), Radius = 0.085f,
            Height = 0.27f, Rate = 60f, SizeMin = 0.09f, SizeMax = 0.16f, Life = 0.6f,
            ColourA = new Color(1f, 0.85f, 0.45f, 1f), ColourB = new Color(1f, 0.32f, 0.06f, 1f)
        };
        /// <summary>
        /// Slots: ceil(56 × 0.6 × 1.3) + 4 = 48.
        /// </summary>
        public static readonly MoteShape UndeadFire = new MoteShape
        {
            Kind = MoteKind.Fire, Centre = new Vector3(0f, 0f, 0.89f), Radius = 0.095f,
            Height = 0.30f, Rate = 56f, SizeMin = 0.10f, SizeMax = 0.17f, Life = 0.6f,
            ColourA = new Color(0.9f, 0.4f, 1f, 1f), ColourB = new Color(0.5f, 0.1f, 0.9f, 1f)
        };

        /// <summary>
        ///   Builds one particle system under <paramref name="parent"/> for the shape,
        ///   using the mist, flame or glow material by its kind; nothing when that
        ///   material is missing.
        /// </summary>
        public static GameObject Build(Transform parent, MoteShape s,
                                       Material glow, Material mist, Material flame)
        {
            // Glow and Rise both use the glow material.
            var material = s.Kind == MoteKind.Mist ? mist
                         : s.Kind == MoteKind.Fire ? flame : glow;
            if (material == null) return null;
            // For example, "motes_fire".
            var motes = new GameObject("motes_" + s.Kind.ToString().ToLowerInvariant());
            motes.layer = parent.gameObject.layer;
            motes.transform.SetParent(parent, false);
            motes.transform.localPosition = s.Centre;
            motes.transform.localRotation = Quaternion.identity;

            var system = motes.AddComponent<ParticleSystem>();
            // An added system starts playing, and settings such as duration cannot be changed
            // while it plays, so it is stopped first.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = system.main;
            main.loop = true;
            main.playOnAwake = true;
            // Prewarm only works on a looping system. It runs one 5 s cycle ahead, so the head is
            // already full when it appears.
            main.prewarm = true;
            main.duration = 5f;
            // Positions follow the staff. Rise moves particles in world space, so rising is always
            // up, however the staff is held.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            main.gravityModifier = 0f;
            // Each particle lives between 70% and 100% of Life. For example, Life 2.6 gives 1.82
            // to 2.6 s.
            main.startLifetime = new ParticleSystem.MinMaxCurve(s.Life * 0.7f, s.Life);
            main.startSize = new ParticleSystem.MinMaxCurve(s.SizeMin, s.SizeMax);
            main.startColor = new ParticleSystem.MinMaxGradient(s.ColourA, s.ColourB);
            // Enough slots for the spawn rate and the lifetime, with headroom kept, so
            // a particle is never culled for want of one.
            main.maxParticles = Mathf.CeilToInt(s.Rate * s.Life * 1.3f) + 4;
            main.cullingMode = ParticleSystemCullingMode.Automatic;

            var emission = system.emission;
            emission.enabled = true;
            emission.rateOverTime = s.Rate;

            var shape = system.shape;
            shape.enabled = true;

            // Everything fades in, holds its colour and fades out.
            var visible = new[]
            {
                new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.25f),
                new GradientAlphaKey(1f, 0.6f), new GradientAlphaKey(0f, 1f)
            };
            // White colour keys leave the start colour as the only tint.
            var held = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

            switch (s.Kind)
            {
                case MoteKind.Mist:
                {
                    // A cloud filling the staff's head from Centre: it drifts, spins and grows.
                    shape.shapeType = ParticleSystemShapeType.Sphere;
                    shape.radius = s.Radius;
                    main.startSpeed = new ParticleSystem.MinMaxCurve(0.01f, 0.05f);    // only a nudge
                    main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                    // The speed is Height spread over the lifetime, varied from 75% to 125%.
                    // StoneMist rises at about 0.038 m/s, and GolemFrost sinks at about 0.043 m/s.
                    Rise(system, s.Height / s.Life, 0.02f);
                    Spin(system, 0.35f);
                    // From 0.7 to 1.25 times the start size.
                    Grow(system, 0.7f, 1.25f);
                    Fade(system, held, visible);
                    break;
                }
                case MoteKind.Glow:
                {
                    // Motes that come and go around the head.
                    shape.shapeType = ParticleSystemShapeType.Sphere;
                    shape.radius = s.Radius;
                    main.startSpeed = 0f;
                    main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                    Spin(system, 0.4f);
                    Fade(system, held, visible);
                    break;
                }
                case MoteKind.Rise:
                {
                    // Motes that rise and drift a little as they do.
                    shape.shapeType = ParticleSystemShapeType.Sphere;
                    shape.radius = s.Radius;
                    // Spawns in the outer part of the sphere rather than at its centre.
                    shape.radiusThickness = 0.5f;
                    main.startSpeed = 0f;
                    Rise(system, s.Height / s.Life, 0.03f);
                    // The alpha holds longer than the other kinds, from 20% to 70% of the
                    // lifetime.
                    Fade(system, held, new[]
                    {
                        new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f),
                        new GradientAlphaKey(1f, 0.7f), new GradientAlphaKey(0f, 1f)
                    });
                    break;
                }
                case MoteKind.Fire:
                {
                    // Flames spawned over a circle that rise, swell, shift colour and die out.
                    shape.shapeType = ParticleSystemShapeType.Circle;
                    shape.radius = s.Radius;
                    // A thickness of 1 spawns over the whole disc, not just its rim.
                    shape.radiusThickness = 1f;
                    main.startSpeed = 0f;
                    // This overrides the ColourA to ColourB start colour set above.
                    main.startColor = Color.white;    // the colour comes from the gradient below
                    // Start rotation is in radians, so ±0.25 is about ±14°.
                    main.startRotation = new ParticleSystem.MinMaxCurve(-0.25f, 0.25f);
                    // DemonFire rises at about 0.45 m/s, which is 0.27 m over 0.6 s.
                    Rise(system, s.Height / s.Life, 0.06f);

                    // Larger than it starts, then shrinking away.
                    var size = new AnimationCurve(
                        new Keyframe(0f, 0.55f), new Keyframe(0.2f, 1f), new Keyframe(1f, 0f));
                    var resize = system.sizeOverLifetime;
                    resize.enabled = true;
                    resize.size = new ParticleSystem.MinMaxCurve(1f, size);

                    // ColourA to ColourB to a darkened ColourB, fading in and out.
                    var darkest = Color.Lerp(s.ColourB, Color.black, 0.5f);
                    Fade(system,
                        new[]
                        {
                            new GradientColorKey(s.ColourA, 0f),
                            new GradientColorKey(s.ColourB, 0.45f),
                            new GradientColorKey(darkest, 1f)
                        },
                        new[]
                        {
                            new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.12f),
                            new GradientAlphaKey(0.75f, 0.6f), new GradientAlphaKey(0f, 1f)
                        });

                    var turbulence = system.noise;
                    turbulence.enabled = true;
                    turbulence.strength = 0.12f;
                    turbulence.frequency = 3f;
                    turbulence.scrollSpeed = 1.5f;
                    turbulence.damping = true;
                    break;
                }
            }

            var renderer = motes.GetComponent<ParticleSystemRenderer>();
            // Shared, so systems using this material do not each get a copy.
            renderer.sharedMaterial = material;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // Mist is sorted with a fudge of one, the other kinds with none.
            renderer.sortingFudge = s.Kind == MoteKind.Mist ? 1f : 0f;

            // Started only after every module is set.
            system.Play(true);
            return motes;
        }

        // The rise and drift a kind keeps over its lifetime, in world space.
        static void Rise(ParticleSystem system, float speed, float drift)
        {
            var velocity = system.velocityOverLifetime;
            velocity.enabled = true;
            velocity.space = ParticleSystemSimulationSpace.World;
            velocity.x = new ParticleSystem.MinMaxCurve(-drift, drift);
            velocity.y = new ParticleSystem.MinMaxCurve(speed * 0.75f, speed * 1.25f);
            velocity.z = new ParticleSystem.MinMaxCurve(-drift, drift);
        }

        // A spin either way, up to the given speed.
        static void Spin(ParticleSystem system, float most)
        {
            var spin = system.rotationOverLifetime;
            spin.enabled = true;
            // In radians per second: 0.35 is about 20° a second.
            spin.z = new ParticleSystem.MinMaxCurve(-most, most);
        }

        // From one size to another over the lifetime.
        static void Grow(ParticleSystem system, float from, float to)
        {
            var size = system.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, from), new Keyframe(1f, to)));
        }

        // Its colour and alpha over its lifetime.
        static void Fade(ParticleSystem system, GradientColorKey[] colours, GradientAlphaKey[] alphas)
        {
            var fade = system.colorOverLifetime;
            fade.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(colours, alphas);
            fade.color = new ParticleSystem.MinMaxGradient(gradient);
        }

        /// <summary>
        ///   The flame sheet: a 64 by 64 white texture whose alpha draws a flame that is
        ///   widest low down and narrows to the tip, softened at its edges.
        /// </summary>
        public static Texture2D FlameTexture()
        {
            const int width = 64, height = 64;
            // DontUnloadUnusedAsset keeps the texture alive through unused-asset unloads, even
            // with nothing referencing it.
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                name = "SkaStaffs_flame",
                hideFlags = HideFlags.DontUnloadUnusedAsset,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            for (var y = 0; y < height; y++)
            {
                // Pixel centres run from 1/128 to 127/128.
                var heightFraction = (y + 0.5f) / height;
                // The half-width of the flame. The square-root term rounds the base below 22% of
                // the height, where the half-width peaks at about 0.365. Above that point it
                // narrows to nothing at the top.
                var ramp = 0.44f * Mathf.Pow(1f - heightFraction, 0.75f)
                         * Mathf.Sqrt(Mathf.Clamp01(heightFraction / 0.22f));
                for (var x = 0; x < width; x++)
                {
                    // 0 at the centre column, rising to about 0.49 at either edge.
                    var offCentre = Mathf.Abs((x + 0.5f) / width * 2f - 1f) * 0.5f;
                    var column = ramp > 0.001f ? Mathf.Clamp01(1f - offCentre / ramp) : 0f;
                    // The power softens the edge. The second factor fades the top third; at 90% of
                    // the height it is 0.3.
                    column = Mathf.Pow(column, 1.4f) * Mathf.Clamp01((1f - heightFraction) * 3f);
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, column));
                }
            }
            // No mipmaps are built, and the CPU copy is freed, so the pixels cannot be set again
            // afterwards.
            texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            return texture;
        }
    }
}

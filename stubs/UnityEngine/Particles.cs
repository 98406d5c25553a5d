// Stand-in for Unity's particle systems (plain stand-in: no engine, nothing is drawn; modules hold what is set, particles are stored, not simulated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4,
        Circle = 10,
    }

    public enum ParticleSystemRenderMode
    {
        Billboard,
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local,
    }

    public enum ParticleSystemCullingMode
    {
        Automatic,
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoConstants,
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
    }

    public enum ParticleSystemForceFieldShape
    {
        Sphere,
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float sortingFudge { get; set; }
    }

    /// <summary>A force field's settings, held as set.</summary>
    public sealed class ParticleSystemForceField : Behaviour
    {
        public ParticleSystemForceFieldShape shape { get; set; }
        public float startRange { get; set; }
        public float endRange { get; set; } = 1f;
        public ParticleSystem.MinMaxCurve gravity { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        // The modules' settings; each module struct is a view onto one of these.
        [Serializable]
        internal sealed class MainData
        {
            public float duration = 5f;
            public bool loop = true;
            public bool prewarm;
            public bool playOnAwake = true;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startRotation = 0f;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve gravityModifier = 0f;
            public ParticleSystemSimulationSpace simulationSpace;
            public float simulationSpeed = 1f;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000;
            public ParticleSystemCullingMode cullingMode;
        }

        [Serializable]
        internal sealed class EmissionData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public Burst[] bursts = new Burst[0];
        }

        [Serializable]
        internal sealed class ShapeData
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
            public float radiusThickness = 1f;
        }

        [Serializable]
        internal sealed class ColorData
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        [Serializable]
        internal sealed class SizeData
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        [Serializable]
        internal sealed class VelocityData
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve x = 0f, y = 0f, z = 0f;
        }

        [Serializable]
        internal sealed class RotationData
        {
            public bool enabled;
            public MinMaxCurve z = 0f;
        }

        [Serializable]
        internal sealed class NoiseData
        {
            public bool enabled;
            public MinMaxCurve strength = 1f;
            public MinMaxCurve frequency = 0.5f;
            public MinMaxCurve scrollSpeed = 0f;
            public bool damping = true;
        }

        private MainData m_main = new MainData();
        private EmissionData m_emission = new EmissionData();
        private ShapeData m_shape = new ShapeData();
        private ColorData m_colorOverLifetime = new ColorData();
        private SizeData m_sizeOverLifetime = new SizeData();
        private VelocityData m_velocityOverLifetime = new VelocityData();
        private RotationData m_rotationOverLifetime = new RotationData();
        private NoiseData m_noise = new NoiseData();
        private List<Particle> m_particles = new List<Particle>();
        /// <summary>
        /// A new system counts as playing from construction here, whatever playOnAwake holds. In
        /// Unity, a system with playOnAwake turned off reports isPlaying as false until Play is
        /// called.
        /// </summary>
        private bool m_playing = true;

        public MainModule main => new MainModule(m_main);
        public EmissionModule emission => new EmissionModule(m_emission);
        public ShapeModule shape => new ShapeModule(m_shape);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(m_colorOverLifetime);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(m_sizeOverLifetime);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(m_velocityOverLifetime);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(m_rotationOverLifetime);
        public NoiseModule noise => new NoiseModule(m_noise);

        public bool isPlaying => m_playing;
        public int particleCount => m_particles.Count;

        public void Play(bool withChildren)
        {
            m_playing = true;
            if (withChildren) foreach (ParticleSystem child in Children()) child.m_playing = true;
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_playing = false;
            m_particles.Clear();
            if (withChildren) foreach (ParticleSystem child in Children()) child.Stop(false, stopBehavior);
        }

        public void Clear()
        {
            m_particles.Clear();
            foreach (ParticleSystem child in Children()) child.m_particles.Clear();
        }

        private IEnumerable<ParticleSystem> Children()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
                if (system != this) yield return system;
        }

        public int GetParticles(Particle[] particles, int size)
        {
            int n = Math.Min(Math.Min(size, particles.Length), m_particles.Count);
            m_particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) m_particles.Add(particles[i]);
        }

        [Serializable]
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
        }

        [Serializable]
        public struct Burst
        {
            public Burst(float time, short count)
            {
                this.time = time;
                this.count = count;
            }

            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = constant;
                constantMax = constant;
                curve = null;
                curveMultiplier = 1f;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
                curve = null;
                curveMultiplier = 1f;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                mode = ParticleSystemCurveMode.Curve;
                constantMin = 0f;
                constantMax = 0f;
                this.curve = curve;
                curveMultiplier = multiplier;
            }

            internal ParticleSystemCurveMode mode;
            internal float constantMin;
            internal float constantMax;
            internal AnimationCurve curve;
            internal float curveMultiplier;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                colorMin = color;
                colorMax = color;
                gradient = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                mode = ParticleSystemGradientMode.Gradient;
                colorMin = Color.white;
                colorMax = Color.white;
                this.gradient = gradient;
            }

            internal ParticleSystemGradientMode mode;
            internal Color colorMin;
            internal Color colorMax;
            internal Gradient gradient;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            private readonly MainData d;

            internal MainModule(MainData data)
            {
                d = data;
            }

            public float duration { get => d.duration; set => d.duration = value; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool prewarm { get => d.prewarm; set => d.prewarm = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxCurve startRotation { get => d.startRotation; set => d.startRotation = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public MinMaxCurve gravityModifier { get => d.gravityModifier; set => d.gravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.simulationSpace; set => d.simulationSpace = value; }
            public float simulationSpeed { get => d.simulationSpeed; set => d.simulationSpeed = value; }
            public ParticleSystemScalingMode scalingMode { get => d.scalingMode; set => d.scalingMode = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = value; }
            public ParticleSystemCullingMode cullingMode { get => d.cullingMode; set => d.cullingMode = value; }
        }

        public struct EmissionModule
        {
            private readonly EmissionData d;

            internal EmissionModule(EmissionData data)
            {
                d = data;
            }

            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }

            public void SetBursts(Burst[] bursts) => d.bursts = (Burst[])(bursts ?? new Burst[0]).Clone();
        }

        public struct ShapeModule
        {
            private readonly ShapeData d;

            internal ShapeModule(ShapeData data)
            {
                d = data;
            }

            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public float radius { get => d.radius; set => d.radius = value; }
            public float radiusThickness { get => d.radiusThickness; set => d.radiusThickness = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ColorData d;

            internal ColorOverLifetimeModule(ColorData data)
            {
                d = data;
            }

            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly SizeData d;

            internal SizeOverLifetimeModule(SizeData data)
            {
                d = data;
            }

            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve size { get => d.size; set => d.size = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly VelocityData d;

            internal VelocityOverLifetimeModule(VelocityData data)
            {
                d = data;
            }

            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public ParticleSystemSimulationSpace space { get => d.space; set => d.space = value; }
            public MinMaxCurve x { get => d.x; set => d.x = value; }
            public MinMaxCurve y { get => d.y; set => d.y = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
        }

        public struct RotationOverLifetimeModule
        {
            private readonly RotationData d;

            internal RotationOverLifetimeModule(RotationData data)
            {
                d = data;
            }

            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve z { get => d.z; set => d.z = value; }
        }

        public struct NoiseModule
        {
            private readonly NoiseData d;

            internal NoiseModule(NoiseData data)
            {
                d = data;
            }

            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve strength { get => d.strength; set => d.strength = value; }
            public MinMaxCurve frequency { get => d.frequency; set => d.frequency = value; }
            public MinMaxCurve scrollSpeed { get => d.scrollSpeed; set => d.scrollSpeed = value; }
            public bool damping { get => d.damping; set => d.damping = value; }
        }
    }

    public struct Color32
    {
        /// <summary>
        /// The arguments are dropped and nothing is stored, unlike Unity's Color32, which keeps r,
        /// g, b and a in public fields. A Particle's startColor therefore carries no colour in this
        /// stub.
        /// </summary>
        public Color32(byte r, byte g, byte b, byte a)
        {
        }
    }
}

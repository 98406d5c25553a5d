using UnityEngine;

namespace Staffs
{
    /// <summary>
    /// A ring of light lying on the ground round a cast: it spreads out from its centre, holds, and fades away,
    /// drawn with the staffs' line material from <see cref="Vfx.Line"/>.
    /// </summary>
    internal sealed class GroundRing : MonoBehaviour
    {
        /// <summary>Points round the ring. The first is drawn again at the end, which closes it.</summary>
        private const int Segments = 64;
        /// <summary>How far the ring floats above the ground, so the terrain does not swallow it.</summary>
        private const float Lift = 0.12f;
        /// <summary>The ring fades out over its last half second, or over its last half when it is shorter than a second.</summary>
        private const float FadeSeconds = 0.5f;
        /// <summary>A ring that follows is laid on the ground again once its centre has moved this far.</summary>
        private const float Resample = 1f;

        private LineRenderer _line;
        private Transform _follow;
        private bool _following;
        private Vector3 _centre, _sampledAt;
        /// <summary>The ground's height under each point of the ring at its full radius.</summary>
        private readonly float[] _rim = new float[Segments];
        private float _radius, _seconds, _grow, _alpha, _age;
        private Color _colour;

        /// <summary>
        /// Lays a ring of <paramref name="radius"/> metres on the ground at <paramref name="at"/>, which callers
        /// have already put on the ground. It lasts <paramref name="seconds"/> at <paramref name="baseAlpha"/>,
        /// fading out at the end. Over the first <paramref name="grow"/> seconds it spreads from a tenth of its
        /// radius to all of it; 0 shows it whole at once. Given <paramref name="follow"/>, it stays centred on
        /// the ground under that transform, and stays where it last was if the transform goes.
        /// </summary>
        public static void Spawn(Vector3 at, float radius, float seconds, Color colour, float baseAlpha,
            float grow = 0f, Transform follow = null)
        {
            if (radius <= 0f || seconds <= 0f) return;
            // The material is checked before anything is created, so a failure leaves no object behind.
            Material material = Vfx.Line();
            if (material == null) return;

            GameObject go = new GameObject("SkaStaffs_ring");
            go.transform.position = at;
            // World space, so a following ring is moved by its points alone.
            LineRenderer line = AddLine(go, material);
            // A 20 m ring is half a metre wide, a 4 m ring a tenth of one.
            line.widthMultiplier = Mathf.Clamp(radius * 0.025f, 0.1f, 0.5f);
            line.positionCount = Segments + 1;

            GroundRing ring = go.AddComponent<GroundRing>();
            ring._line = line;
            ring._centre = at;
            ring._radius = radius;
            ring._seconds = seconds;
            ring._grow = Mathf.Max(0f, grow);
            ring._alpha = baseAlpha;
            ring._colour = colour;
            ring._follow = follow;
            ring._following = follow != null;
            ring.Sample();
            // Drawn now rather than at the first Update, so the ring never shows a frame with its points
            // all at the world's origin.
            ring.Draw();
            Destroy(go, seconds);
        }

        private void Update()
        {
            _age += Time.deltaTime;
            // A followed transform that has been destroyed leaves the ring where it last was.
            if (_following && _follow)
            {
                _centre = Vfx.OnGround(_follow.position);
                if ((_centre - _sampledAt).sqrMagnitude > Resample * Resample) Sample();
            }
            Draw();
        }

        /// <summary>
        /// Finds the ground under each point of the full ring, so that the ring lies over slopes rather than
        /// cutting through them. A point whose ground is far above or below the centre (a tree, a roof, a
        /// cliff's foot) is held at the centre's height instead, which keeps spikes out of the ring.
        /// </summary>
        private void Sample()
        {
            _sampledAt = _centre;
            float reach = Mathf.Max(1f, _radius * 0.5f);
            for (int i = 0; i < Segments; i++)
            {
                float angle = 2f * Mathf.PI * i / Segments;
                Vector3 point = _centre + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * _radius;
                float height = Vfx.GroundHeight(point);
                _rim[i] = Mathf.Abs(height - _centre.y) <= reach ? height : _centre.y;
            }
        }

        private void Draw()
        {
            // Spreading eases out: fast at first, settling at the full radius.
            float spread = 1f;
            if (_grow > 0f)
            {
                float u = Mathf.Clamp01(_age / _grow);
                spread = Mathf.Lerp(0.1f, 1f, 1f - (1f - u) * (1f - u));
            }
            float radius = _radius * spread;

            // Full alpha until the fade, then down to nothing as the ring is destroyed.
            float fade = Mathf.Min(FadeSeconds, _seconds * 0.5f);
            float alpha = _alpha * Mathf.Clamp01((_seconds - _age) / fade);
            Color colour = new Color(_colour.r, _colour.g, _colour.b, alpha);
            _line.startColor = colour;
            _line.endColor = colour;

            for (int i = 0; i <= Segments; i++)
            {
                // i == Segments is the first point again.
                int at = i % Segments;
                float angle = 2f * Mathf.PI * at / Segments;
                // While spreading, each point's height is taken part way from the centre's to its rim's.
                float y = Mathf.Lerp(_centre.y, _rim[at], spread) + Lift;
                Vector3 point = new Vector3(_centre.x + Mathf.Cos(angle) * radius, y, _centre.z + Mathf.Sin(angle) * radius);
                _line.SetPosition(i, point);
            }
        }

        /// <summary>
        /// A world-space line in the given material, a flat strip facing the camera that casts no shadow, as the ring
        /// and the bolt both draw.
        /// </summary>
        internal static LineRenderer AddLine(GameObject go, Material material)
        {
            LineRenderer line = go.AddComponent<LineRenderer>();
            line.sharedMaterial = material;
            line.useWorldSpace = true;
            line.textureMode = LineTextureMode.Stretch;
            line.alignment = LineAlignment.View;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            return line;
        }
    }

    /// <summary>
    /// A bolt of lightning: a jagged line from one point to another that flashes and dies away, with a point light
    /// near where it lands when it is given one.
    /// </summary>
    internal sealed class Bolt : MonoBehaviour
    {
        /// <summary>About how long each straight piece of a bolt is, in metres.</summary>
        private const float Step = 1.5f;
        private const int FewestPieces = 4;
        private const int MostPieces = 48;

        private LineRenderer _line;
        private Light _light;
        private Color _colour;
        private float _width, _peak, _seconds, _age;

        /// <summary>
        /// A bolt from <paramref name="from"/> to <paramref name="to"/>, <paramref name="width"/> metres wide,
        /// lasting <paramref name="seconds"/>. Every point between the ends is pushed sideways at random by up to
        /// <paramref name="jag"/> metres; the ends stay where they are. A <paramref name="light"/> above zero adds a
        /// point light of that intensity and <paramref name="range"/>, a metre back from <paramref name="to"/>,
        /// fading with the bolt.
        /// </summary>
        public static void Spawn(Vector3 from, Vector3 to, float width, float seconds, Color colour, float jag,
            float light = 0f, float range = 10f)
        {
            if (seconds <= 0f) return;
            Material material = Vfx.Line();
            // Without the line material the flash of light is still given, when there is one.
            if (material == null && light <= 0f) return;

            Vector3 way = to - from;
            float length = way.magnitude;
            GameObject go = new GameObject("SkaStaffs_bolt");
            // The light sits a metre back along the bolt from where it lands, or half way on a short one, so that it
            // lights the ground round the point rather than grazing it.
            go.transform.position = length > 0f ? to - way / length * Mathf.Min(1f, length * 0.5f) : to;
            Bolt bolt = go.AddComponent<Bolt>();
            bolt._colour = colour;
            bolt._width = width;
            bolt._seconds = seconds;

            if (material != null)
            {
                LineRenderer line = GroundRing.AddLine(go, material);
                line.numCornerVertices = 1;     // crisp angles, as lightning has
                // A 90 m bolt gets 48 pieces, a 1 m spark 4.
                int pieces = Mathf.Clamp(Mathf.CeilToInt(length / Step), FewestPieces, MostPieces);
                line.positionCount = pieces + 1;
                Jag(line, from, way, pieces, jag);
                bolt._line = line;
            }

            if (light > 0f)
            {
                Light glow = go.AddComponent<Light>();
                glow.type = LightType.Point;
                glow.color = colour;
                glow.range = range;
                glow.intensity = light;
                glow.shadows = LightShadows.None;
                bolt._light = glow;
                bolt._peak = light;
            }

            bolt.Fade();
            Destroy(go, seconds);
        }

        /// <summary>Lays the bolt's points along the way, each but the two ends pushed sideways at random.</summary>
        private static void Jag(LineRenderer line, Vector3 from, Vector3 way, int pieces, float jag)
        {
            // Two directions across the bolt. A bolt straight up or down has no sideways from up, so forward is
            // crossed with instead.
            Vector3 along = way.normalized;
            Vector3 side = Vector3.Cross(along, Vector3.up);
            if (side.sqrMagnitude < 0.01f) side = Vector3.Cross(along, Vector3.forward);
            side = side.normalized;
            Vector3 other = Vector3.Cross(along, side).normalized;

            line.SetPosition(0, from);
            for (int i = 1; i < pieces; i++)
            {
                Vector2 push = Random.insideUnitCircle * jag;
                line.SetPosition(i, from + way * ((float)i / pieces) + side * push.x + other * push.y);
            }
            line.SetPosition(pieces, from + way);
        }

        private void Update()
        {
            _age += Time.deltaTime;
            Fade();
        }

        /// <summary>
        /// t falls from 1 to 0 over the bolt's life. The line narrows to half its width and stays opaque for the
        /// first 37.5 % of its life, as <see cref="Crackle"/>'s arcs do; the light dims with t.
        /// </summary>
        private void Fade()
        {
            float t = Mathf.Clamp01(1f - _age / _seconds);
            if (_line != null)
            {
                _line.widthMultiplier = _width * (0.5f + 0.5f * t);
                Color colour = new Color(_colour.r, _colour.g, _colour.b, Mathf.Min(1f, t * 1.6f));
                _line.startColor = colour;
                _line.endColor = colour;
            }
            if (_light != null) _light.intensity = _peak * t;
        }
    }
}

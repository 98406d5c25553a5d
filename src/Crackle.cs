using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Staffs;

/// <summary>
/// Short-lived jagged light arcs crackling over a staff's ball. Each arc is a polyline laid by
/// <see cref="CrackleArcs"/> and re-jagged several times a second, drawn from a small pool of line renderers.
/// </summary>
internal sealed class Crackle : MonoBehaviour
{
    /// <summary>
    /// At most this many arcs show at once; Begin drops a new arc when every slot is live.
    /// </summary>
    private const int PoolSize = 8;             // arcs alive
    private const float ReshapeEvery = 0.035f;  // roughly 28 Hz jitter

    public float ShaftFrom, ShaftTo, ShaftRadiusLow, ShaftRadiusHigh;
    public Vector3 Orb;
    public float OrbRadius, RingRadius;
    public Color ColourA = Color.white, ColourB = Color.white;
    public float Rate = 12f;

    private sealed class Arc
    {
        public LineRenderer Line;
        public CrackleArcs.Kind Kind;
        public readonly List<Vector3> Path = new List<Vector3>();
        public readonly List<Vector3> Outward = new List<Vector3>();
        public readonly List<Vector3> Drawn = new List<Vector3>();
        public float Age, Life, NextReshape;
        public float Width;
        public Color Tint;
        public bool Live;
    }

    // Set before Start so a ball can be handed its shape before it appears.
    public void Set(CrackleShape shape, float rate)
    {
        ShaftFrom = shape.ShaftFrom;
        ShaftTo = shape.ShaftTo;
        ShaftRadiusLow = shape.ShaftRadiusLow;
        ShaftRadiusHigh = shape.ShaftRadiusHigh;
        Orb = shape.Orb;
        OrbRadius = shape.OrbRadius;
        RingRadius = shape.RingRadius;
        ColourA = shape.ColourA;
        ColourB = shape.ColourB;
        Rate = rate;
    }

    private readonly List<Arc> _arcs = new List<Arc>();
    private Renderer _model;
    private float _toNext;
    private CrackleShape _shape;

    private void Start()
    {
        // The line material from Vfx; without it, or without a visible model, there is nothing to draw on.
        _model = GetComponentInChildren<MeshRenderer>();
        Material material = Vfx.Line();
        if (material == null || _model == null || Rate <= 0f) { enabled = false; return; }

        // The public fields are copied once here, so Set must run before Start; later changes to
        // them are not seen.
        _shape = new CrackleShape
        {
            ShaftFrom = ShaftFrom, ShaftTo = ShaftTo, ShaftRadiusLow = ShaftRadiusLow,
            ShaftRadiusHigh = ShaftRadiusHigh, Orb = Orb, OrbRadius = OrbRadius,
            RingRadius = RingRadius, ColourA = ColourA, ColourB = ColourB,
        };
        for (int i = 0; i < PoolSize; i++)
        {
            GameObject go = new GameObject("crackle") { layer = gameObject.layer };
            go.transform.SetParent(transform, false);   // a child of its ball, so it goes with it
            LineRenderer line = go.AddComponent<LineRenderer>();
            line.sharedMaterial = material;
            line.useWorldSpace = false;                 // follows the ball as it bobs
            line.textureMode = LineTextureMode.Stretch;
            line.alignment = LineAlignment.View;        // a flat strip facing the camera
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.numCornerVertices = 1;                 // crisp angles, not soft round bends
            line.enabled = false;
            _arcs.Add(new Arc { Line = line });
        }
    }

    private void Update()
    {
        // The spawn timer is not run down while culled, so no backlog of arcs bursts out when the
        // ball comes back into view.
        if (_model == null || !_model.isVisible)     // culled: the ball is off-screen, so the arcs are too
        {
            foreach (Arc arc in _arcs) Stop(arc);
            return;
        }
        float dt = Time.deltaTime;

        _toNext -= dt;
        // Start disables the component when Rate is not positive, so each pass raises _toNext and
        // the loop ends. After a long frame, several arcs may start in one update.
        while (_toNext <= 0f)
        {
            int burst = Random.value < 0.12f ? 3 : 1; // occasional flash back to back
            for (int i = 0; i < burst; i++) Begin();
            // The gap averages 1/Rate per arc, and a burst of three waits three gaps. At Rate 12,
            // single gaps run 0.025–0.14 s, which is about 12 arcs a second either way.
            _toNext += Random.Range(0.3f, 1.7f) / Rate * burst;
        }

        float scale = transform.lossyScale.x; // the arcs run in the ball's local space, the width does not
        foreach (Arc arc in _arcs)
        {
            if (!arc.Live) continue;

            arc.Age += dt;
            if (arc.Age >= arc.Life) { Stop(arc); continue; }
            if (arc.Age >= arc.NextReshape) Reshape(arc);

            // t falls from 1 to 0 over the arc's life. Width shrinks from full to half. Alpha,
            // min(1, 1.6t), stays opaque for the first 37.5% of the life, then fades.
            float t = 1f - arc.Age / arc.Life;   // flares in, dies off
            arc.Line.widthMultiplier = arc.Width * scale * (0.5f + 0.5f * t);
            Color c = new Color(arc.Tint.r, arc.Tint.g, arc.Tint.b, Mathf.Min(1f, t * 1.6f));
            arc.Line.startColor = c;
            arc.Line.endColor = c;
        }
    }

    private void Begin()
    {
        Arc arc = _arcs.Find(a => !a.Live);
        if (arc == null) return; // every slot taken: skip this one

        arc.Kind = CrackleArcs.Pick(Random.value);
        CrackleArcs.Lay(_shape, arc.Kind, arc.Path, arc.Outward);

        arc.Age = 0f;
        arc.Life = Random.Range(0.06f, 0.2f); // a few frames
        arc.Width = CrackleArcs.Width(Random.value);
        arc.Tint = Color.Lerp(_shape.ColourA, _shape.ColourB, Random.value);
        arc.Live = true;

        // The count must be set before Reshape calls SetPosition. Jag yields one drawn point per
        // path point, so the counts match.
        arc.Line.positionCount = arc.Path.Count;
        Reshape(arc);
        arc.Line.enabled = true;
    }

    // The laid path stays put; the drawn points jitter about it.
    private void Reshape(Arc arc)
    {
        // Timed on Age. A 0.06–0.2 s life gets the initial shape plus up to five reshapes.
        arc.NextReshape = arc.Age + ReshapeEvery;
        CrackleArcs.Jag(arc.Path, arc.Outward, CrackleArcs.Spread(arc.Kind), arc.Drawn);
        for (int i = 0; i < arc.Drawn.Count; i++) arc.Line.SetPosition(i, arc.Drawn[i]);
    }

    private static void Stop(Arc arc)
    {
        if (!arc.Live) return;
        arc.Live = false;
        arc.Line.enabled = false;
    }
}

using UnityEngine;
using Random = UnityEngine.Random;

namespace Staffs;

/// <summary>
/// A staff's cloud of motes, built by <see cref="StaffMotes"/>; the fire kind also flickers the staff's light.
/// </summary>
internal sealed class Motes : MonoBehaviour
{
    /// <summary>
    /// Held as an int and cast back to MoteKind in Start.
    /// </summary>
    public int Kind;
    public Vector3 Centre;
    public float Radius, Height;
    public float Rate, SizeMin, SizeMax, Life;

    private Light _light;
    private float _lightPeak;
    private float _seed;

    public void Set(MoteShape shape)
    {
        Kind = (int)shape.Kind;
        Centre = shape.Centre;
        Radius = shape.Radius;
        Height = shape.Height;
        Rate = shape.Rate;
        SizeMin = shape.SizeMin;
        SizeMax = shape.SizeMax;
        Life = shape.Life;
        ColourA = shape.ColourA;
        ColourB = shape.ColourB;
    }

    public Color ColourA = Color.white, ColourB = Color.white;

    private void Start()
    {
        MoteShape shape = new MoteShape
        {
            Kind = (MoteKind)Kind, Centre = Centre, Radius = Radius, Height = Height,
            Rate = Rate, SizeMin = SizeMin, SizeMax = SizeMax, Life = Life,
            ColourA = ColourA, ColourB = ColourB,
        };
        // The motes are built for every kind. The component stays enabled past this point only to
        // drive a fire light.
        if (StaffMotes.Build(transform, shape, Vfx.Dot(), Vfx.Mist(), Vfx.Flame()) == null) { enabled = false; return; }

        // Only fire motes flicker a light.
        if (shape.Kind != MoteKind.Fire || transform.parent == null) { enabled = false; return; }

        // The light beside the mote cloud: a calm, slight flicker around its own intensity.
        _light = transform.parent.GetComponentInChildren<Light>();
        if (_light == null) { enabled = false; return; }
        // Taken once. From then on Update overwrites the intensity every frame.
        _lightPeak = _light.intensity;
        _seed = Random.value * 100f;
    }

    private void Update()
    {
        if (_light == null) return;
        float t = Time.time * 7f + _seed;
        // The noise gives 0.8–1.0 of the peak, and the sine adds ±0.05, so the light stays roughly
        // between 0.75 and 1.05 of the peak. _seed keeps separate lights out of step.
        _light.intensity = _lightPeak * (0.8f + 0.2f * Mathf.PerlinNoise(t, _seed) + 0.05f * Mathf.Sin(t * 3.1f));
    }
}

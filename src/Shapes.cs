using UnityEngine;

namespace Staffs;

/// <summary>
/// Where a staff's crackle may run, in its model's local space: the shaft lies along +z from the hand and the
/// orb (or the ring round it) sits at its head. <see cref="Crackle"/> keeps a copy, and
/// <see cref="CrackleArcs.Lay"/> lays each arc over it.
/// </summary>
internal struct CrackleShape
{
    /// <summary>The stretch of the shaft, as local z, that arcs may run along; link arcs leave from near ShaftTo.</summary>
    public float ShaftFrom, ShaftTo;
    /// <summary>The shaft's radius at ShaftFrom and at ShaftTo; in between it is interpolated.</summary>
    public float ShaftRadiusLow, ShaftRadiusHigh;
    /// <summary>The centre of the orb at the staff's head.</summary>
    public Vector3 Orb;
    /// <summary>The orb's radius, which sphere arcs and link arcs land on.</summary>
    public float OrbRadius;
    /// <summary>
    /// A ring's radius round Orb, flat in the local x–z plane. Zero (the default) means there is no ring, and orb
    /// arcs run over the sphere instead.
    /// </summary>
    public float RingRadius;
    /// <summary>Each arc is tinted somewhere between these two.</summary>
    public Color ColourA, ColourB;
}

/// <summary>The kinds of cloud a staff's head can have; <see cref="StaffMotes.Build"/> picks its material and motion by this.</summary>
internal enum MoteKind
{
    /// <summary>A slow, soft cloud that drifts up or sinks by Height.</summary>
    Mist,
    /// <summary>Motes that come and go round the head, without rising.</summary>
    Glow,
    /// <summary>Small motes that rise by Height and drift as they go.</summary>
    Rise,
    /// <summary>Flames from a disc, rising by Height, their colour running from ColourA to ColourB.</summary>
    Fire,
}

/// <summary>
/// One cloud of motes at a staff's head, as <see cref="StaffMotes"/> lists them and <see cref="Motes"/> keeps
/// them. A value, like <see cref="CrackleShape"/>, so the shapes StaffMotes holds are copied, never shared.
/// </summary>
internal struct MoteShape
{
    public MoteKind Kind;
    /// <summary>Where the cloud sits, in the staff model's local space.</summary>
    public Vector3 Centre;
    /// <summary>The radius of the sphere, or for fire the disc, that motes start in.</summary>
    public float Radius;
    /// <summary>How far a mote rises over its life; negative sinks it. Glow does not read it.</summary>
    public float Height;
    /// <summary>Motes a second.</summary>
    public float Rate;
    /// <summary>The range of a mote's starting size, in metres.</summary>
    public float SizeMin, SizeMax;
    /// <summary>The longest a mote lives, in seconds; each lives between 70 % and all of it.</summary>
    public float Life;
    /// <summary>The two ends of a mote's colour; for fire, the start and middle of its colour ramp.</summary>
    public Color ColourA, ColourB;
}

// Stand-in for Valheim's ParticleMist and Demister: the mist of the Mistlands and what keeps it away
// (plain stand-in; see README).
//
// ParticleMist lives on its own object (made in WorldContent.cs). While the local player is in the Mistlands it is
// ParticleMist.instance, and its particle system m_ps holds up to m_count mist particles in world space within
// m_range metres round the player: each frame they age and drift by their velocity (at the system's simulation
// speed), those that died or were left behind go, and new ones are added where no Demister keeps the mist off. A
// Demister clears a sphere round itself as wide as the endRange of the ParticleSystemForceField on its object.
// Outside the Mistlands there is no instance and no mist.
using System.Collections.Generic;
using UnityEngine;

public class ParticleMist : MonoBehaviour
{
    public static ParticleMist instance;

    public ParticleSystem m_ps;

    public int m_count = 300;
    public float m_range = 40f;

    private ParticleSystem.Particle[] m_particles = new ParticleSystem.Particle[0];

    private void Awake()
    {
        m_ps = GetComponent<ParticleSystem>();
        if (!m_ps)
        {
            m_ps = gameObject.AddComponent<ParticleSystem>();
        }
        ParticleSystem.MainModule main = m_ps.main;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!player || Heightmap.FindBiome(player.transform.position) != Heightmap.Biome.Mistlands)
        {
            if (instance == this)
            {
                instance = null;
            }
            if (m_ps.particleCount > 0)
            {
                m_ps.Clear();
            }
            return;
        }
        instance = this;

        Vector3 centre = player.transform.position;
        if (m_particles.Length < m_count)
        {
            m_particles = new ParticleSystem.Particle[m_count];
        }
        int count = m_ps.GetParticles(m_particles, Mathf.Min(m_ps.particleCount, m_count));
        float dt = Time.deltaTime * m_ps.main.simulationSpeed;
        float far = m_range * 1.5f;
        int kept = 0;
        for (int i = 0; i < count; i++)
        {
            ParticleSystem.Particle particle = m_particles[i];
            particle.remainingLifetime -= dt;
            particle.position += particle.velocity * dt;
            if (particle.remainingLifetime > 0f && Utils.DistanceXZ(particle.position, centre) < far)
            {
                m_particles[kept++] = particle;
            }
        }
        // A few tries per missing particle: none is placed inside a demister.
        for (int tries = (m_count - kept) * 3; tries > 0 && kept < m_count; tries--)
        {
            Vector2 spot = Random.insideUnitCircle * m_range;
            Vector3 at = new Vector3(centre.x + spot.x, centre.y + Random.Range(0.5f, 6f), centre.z + spot.y);
            if (Demisted(at))
            {
                continue;
            }
            float life = Random.Range(8f, 16f);
            m_particles[kept++] = new ParticleSystem.Particle
            {
                position = at,
                velocity = Vector3.zero,
                startLifetime = life,
                remainingLifetime = life,
                startSize = Random.Range(3f, 6f),
                startColor = new Color32(200, 210, 220, 60),
            };
        }
        m_ps.SetParticles(m_particles, kept);
    }

    private static bool Demisted(Vector3 point)
    {
        foreach (Demister demister in Demister.GetDemisters())
        {
            ParticleSystemForceField field = demister ? demister.m_forceField : null;
            if (field && (point - demister.transform.position).sqrMagnitude < field.endRange * field.endRange)
            {
                return true;
            }
        }
        return false;
    }
}

public class Demister : MonoBehaviour
{
    private static readonly List<Demister> s_demisters = new List<Demister>();

    public ParticleSystemForceField m_forceField;

    public static List<Demister> GetDemisters() => s_demisters;

    private void Awake()
    {
        m_forceField = GetComponent<ParticleSystemForceField>();
    }

    private void OnEnable()
    {
        s_demisters.Add(this);
    }

    private void OnDisable()
    {
        s_demisters.Remove(this);
    }
}

// Stand-in for Valheim's Plant: a sapling that grows into one of its grown prefabs (plain stand-in; see README).
//
// A plant is healthy unless it stands in a biome outside m_biome (WrongBiome), something solid is above it
// (NoSun), or something solid other than the ground is within m_growRadius of it (NotEnoughSpace). Once
// m_growTime seconds have passed since it was planted it grows by itself when healthy (checked every 10 s);
// growing destroys the sapling and spawns a grown prefab in its place.
using UnityEngine;

public class Plant : MonoBehaviour
{
    public enum Status
    {
        Healthy,
        NoSun,
        NotEnoughSpace,
        WrongBiome,
        NotCultivated,
        NoAttachPiece,
        TooHot,
        TooCold,
    }

    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_growTime = 3000f;
    public float m_growRadius = 2f;
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;

    private Status m_status;
    private float m_plantTime;
    private float m_nextCheck;

    // What blocks the sky or crowds a plant: everything solid but the ground.
    private static readonly int s_blockMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "vehicle");
    private static readonly Collider[] s_near = new Collider[64];

    private void Awake()
    {
        m_plantTime = Time.time;
        m_nextCheck = Time.time + 10f;
    }

    private void Update()
    {
        if (Time.time < m_nextCheck)
        {
            return;
        }
        m_nextCheck = Time.time + 10f;
        ZNetView view = GetComponent<ZNetView>();
        if (view && (!view.IsValid() || !view.IsOwner()))
        {
            return;
        }
        float age = Time.time - m_plantTime;
        UpdateHealth(age);
        if (age >= m_growTime && m_status == Status.Healthy)
        {
            Grow();
        }
    }

    // The plant's health does not depend on its age here.
    public void UpdateHealth(double timeSincePlanted)
    {
        m_status = Status.Healthy;
        Vector3 at = transform.position;
        if ((Heightmap.FindBiome(at) & m_biome) == 0)
        {
            m_status = Status.WrongBiome;
        }
        else if (Blocked(Physics.RaycastAll(at + Vector3.up * 0.5f, Vector3.up, 1000f, s_blockMask, QueryTriggerInteraction.Ignore)))
        {
            m_status = Status.NoSun;
        }
        else
        {
            int count = Physics.OverlapSphereNonAlloc(at, m_growRadius, s_near, s_blockMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                if (!Own(s_near[i]))
                {
                    m_status = Status.NotEnoughSpace;
                    break;
                }
            }
        }
    }

    public Status GetStatus()
    {
        return m_status;
    }

    /// <summary>Replaces the sapling by one of its grown prefabs; the grown object, or null when it has none.</summary>
    public GameObject Grow()
    {
        if (m_grownPrefabs == null || m_grownPrefabs.Length == 0)
        {
            return null;
        }
        GameObject prefab = m_grownPrefabs[Random.Range(0, m_grownPrefabs.Length)];
        if (!prefab)
        {
            return null;
        }
        GameObject grown = Instantiate(prefab, transform.position, transform.rotation);
        ZNetView view = GetComponent<ZNetView>();
        if (view && view.IsValid())
        {
            view.Destroy();
        }
        else
        {
            Destroy(gameObject);
        }
        return grown;
    }

    private bool Blocked(RaycastHit[] hits)
    {
        foreach (RaycastHit hit in hits)
        {
            if (!Own(hit.collider))
            {
                return true;
            }
        }
        return false;
    }

    private bool Own(Collider collider)
    {
        return collider.GetComponentInParent<Plant>() == this;
    }
}

// Stand-in for Valheim's Destructible: a thing with health that breaks when damage takes it to nothing
// (plain stand-in; see README).
using UnityEngine;

public class Destructible : MonoBehaviour, IDestructible
{
    public float m_health = 1f;
    public GameObject m_spawnWhenDestroyed;

    private bool m_destroyed;

    /// <summary>Takes the hit's total damage off the health; at none left it breaks.</summary>
    public void Damage(HitData hit)
    {
        if (m_destroyed)
        {
            return;
        }
        m_health -= hit.GetTotalDamage();
        if (m_health <= 0f)
        {
            Break();
        }
    }

    private void Break()
    {
        m_destroyed = true;
        if (m_spawnWhenDestroyed)
        {
            Instantiate(m_spawnWhenDestroyed, transform.position, transform.rotation);
        }
        ZNetView view = GetComponentInParent<ZNetView>();
        if (view && view.IsValid())
        {
            view.Destroy();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}

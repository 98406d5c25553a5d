// Stand-in for the game Valheim's huds: EnemyHud (the bars over characters) and MessageHud
// (plain stand-in: nothing is drawn; the bars are objects with their star rows; see README).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The messages on the player's screen, printed as "[message] text".</summary>
public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public static MessageHud instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        System.Console.Out.WriteLine("[message] " + text);
    }
}

/// <summary>
/// The bars over the characters near the player: each a GUI object with a row of stars per level
/// ("level_2": one star, "level_3": two), shown while the character is within reach.
/// </summary>
public class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public GameObject m_gui;
        public GameObject m_level2;
        public GameObject m_level3;
    }

    public static EnemyHud instance;

    public float m_maxShowDistance = 30f;

    private Dictionary<Character, HudData> m_huds;

    private void Awake()
    {
        instance = this;
        m_huds = new Dictionary<Character, HudData>();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        List<Character> shown = new List<Character>();
        if (player)
        {
            foreach (Character character in Character.GetAllCharacters())
            {
                if (character && character != player && !character.IsDead() &&
                    Vector3.Distance(character.transform.position, player.transform.position) <= m_maxShowDistance)
                {
                    ShowHud(character, false);
                    shown.Add(character);
                }
            }
        }
        foreach (Character gone in new List<Character>(m_huds.Keys))
        {
            if (!shown.Contains(gone))
            {
                if (m_huds[gone].m_gui)
                {
                    Destroy(m_huds[gone].m_gui);
                }
                m_huds.Remove(gone);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowHud(Character c, bool isMount)
    {
        if (!m_huds.TryGetValue(c, out HudData hud))
        {
            hud = new HudData { m_gui = new GameObject("EnemyHud_" + c.name) };
            hud.m_gui.transform.SetParent(transform, false);
            hud.m_level2 = StarRow(hud.m_gui.transform, "level_2", 1);
            hud.m_level3 = StarRow(hud.m_gui.transform, "level_3", 2);
            m_huds[c] = hud;
        }
        hud.m_gui.transform.position = c.transform.position + Vector3.up * (c.GetHeight() + 0.5f);
        hud.m_level2.SetActive(c.GetLevel() == 2);
        hud.m_level3.SetActive(c.GetLevel() >= 3);
    }

    private static GameObject StarRow(Transform gui, string name, int stars)
    {
        GameObject row = new GameObject(name);
        row.transform.SetParent(gui, false);
        for (int i = 0; i < stars; i++)
        {
            GameObject star = new GameObject("star");
            star.transform.SetParent(row.transform, false);
            star.transform.localPosition = new Vector3((i - (stars - 1) * 0.5f) * 16f, 0f, 0f);
        }
        row.SetActive(false);
        return row;
    }

    /// <summary>Stand-in only: the stars shown over a character, the most of any row shown on its bar (0 without a bar).</summary>
    public int StandInStars(Character c)
    {
        if (c == null || !m_huds.TryGetValue(c, out HudData hud) || !hud.m_gui)
        {
            return 0;
        }
        int most = 0;
        foreach (Transform row in hud.m_gui.transform)
        {
            if (row.gameObject.activeSelf)
            {
                most = Mathf.Max(most, row.childCount);
            }
        }
        return most;
    }
}

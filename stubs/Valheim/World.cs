// Stand-in for the game Valheim's entering of a world: the session, the scene and its loops, the huds, the console and
// the local player (plain stand-in; see README).
using UnityEngine;

public static partial class StandInWorld
{
    static partial void EnterWorld();

    /// <summary>A fresh world with a local player at the point; returns the player.</summary>
    public static Player Enter(Vector3 at)
    {
        MakeContent();
        StandIn.Clear();
        MonoUpdaters.s_updateAI.Clear();
        MonoUpdaters.s_customFixedUpdate.Clear();
        MonoUpdaters.s_customUpdate.Clear();
        ZNetView.m_forceDisableInit = false;

        new GameObject("_ZNet").AddComponent<ZNet>();
        new ZRoutedRpc();
        // Wakes at once: the game's prefabs, then Jotunn's, then the plugin's hook.
        new GameObject("_ZNetScene").AddComponent<ZNetScene>();

        EnterWorld();

        new GameObject("_MonoUpdaters").AddComponent<MonoUpdaters>();
        new GameObject("_EnemyHud").AddComponent<EnemyHud>();
        new GameObject("_MessageHud").AddComponent<MessageHud>();
        new GameObject("_Console").AddComponent<Console>();

        GameObject made = Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), at, Quaternion.identity);
        Player player = made.GetComponent<Player>();
        Player.m_localPlayer = player;
        return player;
    }
}

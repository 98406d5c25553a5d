// Stand-in for Valheim's Utils and GameCamera: small helpers, and the camera that follows the local player
// (plain stand-in; see README).
using UnityEngine;

public static class Utils
{
    public static float DistanceXZ(Vector3 v0, Vector3 v1)
    {
        float x = v1.x - v0.x;
        float z = v1.z - v0.z;
        return Mathf.Sqrt(x * x + z * z);
    }

    public static Camera GetMainCamera()
    {
        return Camera.main;
    }
}

/// <summary>Keeps its camera 4 m behind the local player's eye, looking where the player looks.</summary>
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public float m_distance = 4f;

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

    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (!player)
        {
            return;
        }
        Vector3 look = player.GetLookDir();
        transform.position = player.GetEyePoint() - look * m_distance;
        transform.rotation = Quaternion.LookRotation(look);
    }
}

// Stand-in for Valheim's Ship, Vagon, Fish, Aoe and Smoke (plain stand-in; see README): the plugin only tells them
// apart by type, and the stand-in world has none of them in it.
using UnityEngine;

public class Ship : MonoBehaviour
{
}

public class Vagon : MonoBehaviour
{
}

public class Fish : MonoBehaviour
{
}

public class Aoe : MonoBehaviour
{
}

public class Smoke : MonoBehaviour
{
}

// Stand-in for Unity's Animator (plain stand-in: no engine, nothing is animated; it holds its speed).
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
    }
}

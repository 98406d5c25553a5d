// Stand-in for Unity's AudioSource (plain stand-in: no engine, nothing is heard; it holds what is set).
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private bool m_paused;

        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            m_paused = true;
        }

        public void UnPause()
        {
            if (!m_paused) return;
            m_paused = false;
            isPlaying = true;
        }
    }
}

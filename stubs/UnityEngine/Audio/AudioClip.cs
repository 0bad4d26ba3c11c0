// Stand-in for Unity's AudioClip (UnityEngine): the sound is missing art; the clip keeps its sample count and frequency.
namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Frequency = 44100;

        private AudioClip()
        {
        }

        public int samples => m_Samples;

        public int frequency => m_Frequency;

        /// <summary>Seconds: samples / frequency.</summary>
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        public override string ToString() => $"AudioClip '{name}' samples={m_Samples} frequency={m_Frequency} length={length:0.###}s";
    }
}

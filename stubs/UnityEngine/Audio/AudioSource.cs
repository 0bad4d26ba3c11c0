// Stand-in for Unity's AudioSource (UnityEngine): the audio device is a stand-in, so nothing plays; keeps its clip and playback position.
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        private int _timeSamples;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        /// <summary>Nothing starts playback in the project, and the stand-in device plays nothing.</summary>
        public bool isPlaying => false;

        /// <summary>The playback position in samples of the clip.</summary>
        public int timeSamples
        {
            get => _timeSamples;
            set => _timeSamples = value;
        }

        /// <summary>The playback position in seconds (timeSamples / the clip's frequency).</summary>
        public float time => m_Clip != null && m_Clip.frequency > 0 ? (float)_timeSamples / m_Clip.frequency : 0f;

        public override string ToString() => $"AudioSource clip={(m_Clip == null ? "null" : $"'{m_Clip.name}'")} timeSamples={_timeSamples}";
    }
}

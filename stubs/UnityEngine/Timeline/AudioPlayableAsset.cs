// Stand-in for Unity's AudioPlayableAsset (UnityEngine.Timeline): the asset of an audio clip on a timeline (the clip and whether it loops).
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public partial class AudioPlayableAsset : PlayableAsset
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public override string ToString() => $"AudioPlayableAsset clip={(m_Clip == null ? "null" : $"'{m_Clip.name}'")}{(m_Loop ? " loop" : "")}";
    }
}

// Stand-in for Unity's TrackAsset and AudioTrack (UnityEngine.Timeline): a track keeps its clips and mute flag.
using System.Collections.Generic;

namespace UnityEngine.Timeline
{
    public abstract partial class TrackAsset : ScriptableObject
    {
        [SerializeField] private bool m_Muted;
        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();

        public bool muted
        {
            get => m_Muted;
            set => m_Muted = value;
        }

        public IEnumerable<TimelineClip> GetClips() => m_Clips;

        public override string ToString() => $"{GetType().Name} '{name}' clips={m_Clips.Count}{(m_Muted ? " muted" : "")}";
    }

    public partial class AudioTrack : TrackAsset
    {
    }
}

// Stand-in for Unity's TimelineAsset (UnityEngine.Timeline): keeps its tracks; the duration ends with the last clip.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public partial class TimelineAsset : PlayableAsset
    {
        [SerializeField] private List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public IEnumerable<TrackAsset> GetOutputTracks() => m_Tracks.Where(t => t != null);

        public override double duration =>
            GetOutputTracks().SelectMany(t => t.GetClips()).Select(c => c.end).DefaultIfEmpty(0.0).Max();

        public override string ToString() => $"TimelineAsset '{name}' tracks={m_Tracks.Count} duration={duration:0.###}";
    }
}

// Stand-in for Unity's TimelineClip (UnityEngine.Timeline): a clip's place on its track (start, duration, clip-in, time scale) and its asset.
using System;

namespace UnityEngine.Timeline
{
    [Serializable]
    public partial class TimelineClip
    {
        [SerializeField] private double m_Start;
        [SerializeField] private double m_Duration;
        [SerializeField] private double m_ClipIn;
        [SerializeField] private double m_TimeScale = 1.0;
        [SerializeField] private string m_DisplayName = "";
        [SerializeField] private Object m_Asset;

        /// <summary>
        /// Start and duration are stored as given here; Unity's setters keep start at zero or above
        /// and duration above zero.
        /// </summary>
        public double start
        {
            get => m_Start;
            set => m_Start = value;
        }

        public double duration
        {
            get => m_Duration;
            set => m_Duration = value;
        }

        public double end => m_Start + m_Duration;

        public double clipIn
        {
            get => m_ClipIn;
            set => m_ClipIn = value;
        }

        public double timeScale
        {
            get => m_TimeScale;
            set => m_TimeScale = value;
        }

        public string displayName
        {
            get => m_DisplayName;
            set => m_DisplayName = value;
        }

        public Object asset
        {
            get => m_Asset;
            set => m_Asset = value;
        }

        public override string ToString() => $"TimelineClip '{m_DisplayName}' {m_Start:0.###}..{end:0.###}s";
    }
}

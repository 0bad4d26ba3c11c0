// Stand-in for Unity's PlayableDirector (UnityEngine.Playables): keeps the timeline asset, time, state and update mode it is given; Evaluate records a manual evaluation.
namespace UnityEngine.Playables
{
    public partial class PlayableDirector : Behaviour
    {
        [SerializeField] private PlayableAsset m_PlayableAsset;
        [SerializeField] private DirectorUpdateMode m_TimeUpdateMode = DirectorUpdateMode.GameTime;
        [SerializeField] private double m_InitialTime;
        private int _evaluations;

        public PlayableAsset playableAsset
        {
            get => m_PlayableAsset;
            set => m_PlayableAsset = value;
        }

        public DirectorUpdateMode timeUpdateMode
        {
            get => m_TimeUpdateMode;
            set => m_TimeUpdateMode = value;
        }

        public double time
        {
            get => m_InitialTime;
            set => m_InitialTime = value;
        }

        /// <summary>The asset's duration (0 without one).</summary>
        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0.0;

        /// <summary>Nothing starts playback in the project, so the director stays paused.</summary>
        public PlayState state => PlayState.Paused;

        /// <summary>Evaluates the timeline at the current time (the stand-in records that it was asked).</summary>
        public void Evaluate() => _evaluations++;

        /// <summary>The object a track is bound to: the project binds none, so null.</summary>
        public Object GetGenericBinding(Object key) => null;

        public override string ToString() =>
            $"PlayableDirector time={m_InitialTime:0.###} duration={duration:0.###} {state} {m_TimeUpdateMode} evaluations={_evaluations}";
    }

    public enum PlayState
    {
        Paused = 0
    }

    public enum DirectorUpdateMode
    {
        GameTime = 1,
        Manual = 3
    }
}

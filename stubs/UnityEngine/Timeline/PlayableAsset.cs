// Stand-in for Unity's PlayableAsset (UnityEngine.Playables): the base of timeline assets, with a duration.
namespace UnityEngine.Playables
{
    public abstract partial class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0.0;
    }
}

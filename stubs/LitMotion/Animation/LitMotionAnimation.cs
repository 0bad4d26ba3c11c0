// Stand-in for LitMotion.Animation's LitMotionAnimation component: its motions are authored in the editor, so
// this stand-in only records that it was asked to play.
using UnityEngine;

namespace LitMotion.Animation
{
    public partial class LitMotionAnimation : MonoBehaviour
    {
        private int playCount;

        public void Play() => playCount++;

        public override string ToString() => $"played {playCount}x";
    }
}

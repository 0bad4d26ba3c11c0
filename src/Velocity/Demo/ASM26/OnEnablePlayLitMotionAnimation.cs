/*
 * On each enable, starts every LitMotionAnimation on this object and its active children by
 * calling Play on it.
 */
using UnityEngine;
using LitMotion.Animation;

namespace Velocity.Demo.ASM26
{
    public class OnEnablePlayLitMotionAnimation : MonoBehaviour
    {
        void OnEnable()
        {
            var animations = GetComponentsInChildren<LitMotionAnimation>();
            foreach (var animation in animations)
            {
                animation.Play();
            }
        }
    }
}

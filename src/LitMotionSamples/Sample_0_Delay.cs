/*
 * Moves each target's x from -5 to 5 over two seconds, starting i × 0.2 s late, so the fourth
 * target (i = 3) starts after 0.6 s. Values are skipped during the delay.
 */
using LitMotion;
using LitMotion.Extensions;

using UnityEngine;

namespace LitMotionSamples
{
    public class Sample_0_Delay : MonoBehaviour
    {
        [SerializeField] private Transform[] targets;

        private void Start()
        {
            for (int i = 0; i < targets.Length; i++)
            {
                var target = targets[i];
                LMotion.Create(fromValue: -5.0f, toValue: 5.0f, duration: 2.0f)
                    .WithEase(Ease.InOutSine)
                    .WithDelay(i * 0.2f, DelayType.FirstLoop, skipValuesDuringDelay: true)
                    .BindToPositionX(target);
            }
        }
    }
}

/*
 * Compares three loop types, each running five loops of a 1.5 s out-sine motion on x, or 7.5 s in
 * total.
 */
using LitMotion;
using LitMotion.Extensions;

using UnityEngine;

namespace LitMotionSamples
{
    public class Sample_0_Loops : MonoBehaviour
    {
        /// <summary>
        /// Target1 restarts from -5 on every loop, target2 continues from where the last loop
        /// ended, and target3 goes back and forth between -5 and -3.
        /// </summary>
        [SerializeField] private Transform target1;
        [SerializeField] private Transform target2;
        [SerializeField] private Transform target3;

        /// <summary>
        /// Each incremental loop is shifted by the 10-unit span, so its second loop runs from 5 to
        /// 15. The yoyo uses a 2-unit span, which keeps its swing small.
        /// </summary>
        private void Start()
        {
            // Restart
            LMotion.Create(fromValue: -5.0f, toValue: 5.0f, duration: 1.5f)
                .WithEase(Ease.OutSine)
                .WithLoops(5, LoopType.Restart) // Loop 5 times from beginning
                .BindToPositionX(target1);

            // Incremental
            LMotion.Create(fromValue: -5.0f, toValue: 5.0f, duration: 1.5f)
                .WithEase(Ease.OutSine)
                .WithLoops(5, LoopType.Incremental) // Loops beginning from the value after the first
                .BindToPositionX(target2);

            // Yoyo
            LMotion.Create(fromValue: -5.0f, toValue: -3.0f, duration: 1.5f)
                .WithEase(Ease.OutSine)
                .WithLoops(5, LoopType.Yoyo) // forward -> backward -> forward...
                .BindToPositionX(target3);
        }
    }
}

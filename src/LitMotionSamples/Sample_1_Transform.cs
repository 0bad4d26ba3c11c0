/*
 * Builds up three effects that start together, each lasting 3 s with in-out sine easing. Target1
 * only moves on x, target2 also rotates on Z, and target3 also scales from 1 to 1.5.
 */
using LitMotion;
using LitMotion.Extensions;

using UnityEngine;

namespace LitMotionSamples
{
    public class Sample_1_Transform : MonoBehaviour
    {
        [SerializeField] private Transform target1;
        [SerializeField] private Transform target2;
        [SerializeField] private Transform target3;

        private void Start()
        {
            LMotion.Create(-5.0f, 5.0f, 3.0f)
                .WithEase(Ease.InOutSine)
                .BindToPositionX(target1);

            LMotion.Create(-5.0f, 5.0f, 3.0f)
                .WithEase(Ease.InOutSine)
                .BindToPositionX(target2);

            // This motion binds a different property of target2, so it runs alongside the x move.
            LMotion.Create(0.0f, 180.0f, 3.0f)
                .WithEase(Ease.InOutSine)
                .BindToEulerAnglesZ(target2);

            LMotion.Create(-5.0f, 5.0f, 3.0f)
                .WithEase(Ease.InOutSine)
                .BindToPositionX(target3);

            LMotion.Create(0.0f, 180.0f, 3.0f)
                .WithEase(Ease.InOutSine)
                .BindToEulerAnglesZ(target3);

            // Target3 ends up with three parallel motions: position, rotation and scale.
            LMotion.Create(Vector3.one, new Vector3(1.5f, 1.5f, 1.5f), 3.0f)
                .WithEase(Ease.InOutSine)
                .BindToLocalScale(target3);
        }
    }
}

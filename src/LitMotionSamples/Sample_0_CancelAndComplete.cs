/*
 * Runs two identical x-position motions, each looping up to 999 times; a Space press cancels the
 * first and completes the second, so the two ways of ending a motion can be compared.
 */
using LitMotion;
using LitMotion.Extensions;

using UnityEngine;

namespace LitMotionSamples
{
    public class Sample_0_CancelAndComplete : MonoBehaviour
    {
        [SerializeField] private Transform target1;
        [SerializeField] private Transform target2;

        /// <summary>
        /// The handles are kept from Start so that Update can end the motions later.
        /// </summary>
        private MotionHandle handle1;
        private MotionHandle handle2;

        private void Start()
        {
            handle1 = LMotion.Create(fromValue: -5.0f, toValue: 5.0f, duration: 2.0f)
                .WithLoops(999)
                .BindToPositionX(target1);

            handle2 = LMotion.Create(fromValue: -5.0f, toValue: 5.0f, duration: 2.0f)
                .WithLoops(999)
                .BindToPositionX(target2);
        }

        private void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Space))
            {
                return;
            }

            // Each handle is checked first because its motion may already have ended, for example
            // after an earlier Space press.
            if (handle1.IsActive())
            {
                // Cancel halts the first motion where it stands, while Complete below finishes the
                // second.
                handle1.Cancel();
            }

            if (handle2.IsActive())
            {
                handle2.Complete();
            }
        }
    }
}

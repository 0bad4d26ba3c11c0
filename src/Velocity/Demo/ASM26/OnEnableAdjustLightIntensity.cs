/*
 * After each enable, fades a light over Duration seconds: from zero up to TargetIntensity, or with
 * Reversed from TargetIntensity down to zero.
 */
using UnityEngine;

namespace Velocity.Demo.ASM26
{
    public class OnEnableAdjustLightIntensity : MonoBehaviour
    {
        public float TargetIntensity;
        public float Duration;
        public Light Light;
        
        private float _startTime;

        public bool Reversed;
        
        void OnEnable()
        {
            Light.intensity = 0f;
            _startTime = Time.time;
        }

        void Update()
        {
            if (Reversed)
            {
                // Mathf.Lerp clamps its fraction, so after Duration the light holds its end value;
                // e.g. Duration 2 with 1 s elapsed gives half of TargetIntensity.
                Light.intensity = Mathf.Lerp(TargetIntensity, 0f, (Time.time - _startTime) / Duration);
                return;
            }

            Light.intensity = Mathf.Lerp(0f, TargetIntensity, (Time.time - _startTime) / Duration);
        }
    }
}

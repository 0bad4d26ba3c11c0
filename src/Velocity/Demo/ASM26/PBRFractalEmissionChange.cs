/*
 * After each enable, moves the effect's EmissionIntensity from the value it had at enable toward
 * EmissionIntensityTarget over Duration, shaped by Curve.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Velocity.Demo.ASM26
{
    public class PBRFractalEmissionChange : MonoBehaviour
    {
        public float EmissionIntensityStart { get; set; }
        public float EmissionIntensityTarget = 1f;
        public AnimationCurve Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public float Duration;
        public float StartTime;
        public VisualEffect VFX;

        private void OnEnable()
        {
            StartTime = Time.time;
            EmissionIntensityStart = VFX.GetFloat("EmissionIntensity");
        }

        private void Update()
        {
            // A Duration of zero or less jumps straight to the target; the curve's output becomes
            // the Lerp fraction, which Mathf.Lerp clamps to 0..1.
            var t = Duration > 0f ? Mathf.Clamp01((Time.time - StartTime) / Duration) : 1f;
            var value = Mathf.Lerp(EmissionIntensityStart, EmissionIntensityTarget, Curve.Evaluate(t));
            VFX.SetFloat("EmissionIntensity", value);
        }
    }
}

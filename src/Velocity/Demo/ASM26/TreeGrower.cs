/*
 * After each enable, ramps the effect's GrowthPhase linearly from StartValue to EndValue over
 * Duration seconds, then holds EndValue.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Velocity.Demo.ASM26
{
    public class TreeGrower : MonoBehaviour
    {
        public VisualEffect Vfx;
        public float        StartValue = 0.3f;
        public float        EndValue;
        public float        Duration = 1f;
        private float       _startTime;

        private void OnEnable()
        {
            _startTime = Time.time;
        }

        private void Update()
        {
            // E.g. StartValue 0.3, EndValue 1, Duration 1: half a second in gives 0.65.
            var t = Mathf.Clamp01((Time.time - _startTime) / Duration);
            Vfx.SetFloat("GrowthPhase", Mathf.Lerp(StartValue, EndValue, t));
        }
    }
}

/*
 * After each enable, drives Time.timeScale from Curve over Duration real seconds, then stops
 * changing it; disabling can put the scale back to 1.
 */
using UnityEngine;

namespace Velocity.Demo.ASM26
{
    public class OnEnableAdjustTimescale : MonoBehaviour
    {
        public AnimationCurve Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public float          Duration = 5f;
        public bool           ResetToOneOnDisable = true;

        private float _startTime;
        private bool  _isRunning;

        private void OnEnable()
        {
            // Unscaled time is read because this script changes the time scale, and a curve
            // reaching zero would otherwise freeze its own progress.
            _startTime = Time.unscaledTime;
            _isRunning = true;
        }

        private void OnDisable()
        {
            if (ResetToOneOnDisable)
                Time.timeScale = 1f;
        }

        private void Update()
        {
            if (!_isRunning)
                return;

            float t = (Time.unscaledTime - _startTime) / Duration;
            float timeScale = Curve.Evaluate(Mathf.Clamp01(t));

            Time.timeScale = Mathf.Max(0f, timeScale);

            // The flag drops only once t passes 1, so the last write uses the curve's end value.
            if (t > 1f)
                _isRunning = false;
        }
    }
}

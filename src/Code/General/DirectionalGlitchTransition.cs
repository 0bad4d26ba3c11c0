/*
 * On enable, writes Direction and Speed into the volume's DirectionalGlitch override and tweens
 * its intensity up to MaxIntensity and back to zero. Awake caches that override for OnEnable to
 * write to.
 */
using LitMotion;
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.General
{
    class DirectionalGlitchTransition : MonoBehaviour
    {
        public Volume Volume;
        public float MaxIntensity = 10;
        public Vector2 Direction = Vector2.right;
        public float Speed = 0.5f;

        private DirectionalGlitch _glitchComponent;
        private MotionHandle _motion;

        void Awake()
        {
            Volume.profile.TryGet(out _glitchComponent);
        }

        void OnEnable()
        {
            _glitchComponent.direction.value = Direction;
            _glitchComponent.speed.value = Speed;
            // The value runs from 0 to 1 over one second, then Yoyo plays it back from 1 to 0.
            // Intensity therefore peaks at MaxIntensity (10 by default) and returns to 0 after two
            // seconds.
            _motion = LMotion.Create(0f, 1f, 1f)
                .WithEase(Ease.InOutSine)
                .WithLoops(2, LoopType.Yoyo)
                .Bind(val => _glitchComponent.intensity.value = Mathf.Lerp(0f, MaxIntensity, val));
        }

        // A motion still running when disabled or destroyed stops, so the next enable's motion is alone.
        void OnDisable()
        {
            if (_motion.IsActive())
                _motion.Cancel();
        }
    }
}

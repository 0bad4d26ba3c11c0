using UnityEngine;
using UnityEngine.VFX;
using LitMotion;
using LitMotion.Extensions;
using LitMotion.Adapters;

namespace Velocity.Demo.ASM26
{
    /// <summary>
    /// On each enable, tweens the effect's ball radius range and then its noise frequency; tweens
    /// stop when the object is disabled or destroyed.
    /// </summary>
    public class NoiseCubeShapeChange : MonoBehaviour
    {
        [SerializeField] private VisualEffect Target;
        private readonly CompositeMotionHandle _motions = new CompositeMotionHandle();

        private void OnEnable()
        {
            var ballRadius = LMotion.Create(new Vector2(0.5f, 2.2f), new Vector2(1f, 2f), 2f);
            ballRadius = ballRadius.WithEase(Ease.InOutSine);
            ballRadius.Bind(x => Target.SetVector2("BallRadiusMinMax", x)).AddTo(_motions);

            // Rises from 2 to 10 between 5.5 s and 6.5 s.
            var freq = LMotion.Create(2f, 10f, 1f);
            freq = freq.WithDelay(5.5f);
            freq = freq.WithEase(Ease.InOutSine);
            freq.Bind(x => Target.SetFloat("NoiseFrequency", x)).AddTo(_motions);

            // Starts right as the first one ends, then falls from 10 to 5 by 9.5 s.
            freq = LMotion.Create(10f, 5f, 3f);
            freq = freq.WithDelay(6.5f);
            freq = freq.WithEase(Ease.InOutSine);
            freq.Bind(x => Target.SetFloat("NoiseFrequency", x)).AddTo(_motions);
        }

        private void OnDisable()
        {
            _motions.Cancel();
        }
    }
}

/*
 * Builds a timed ramp with LitMotion on each enable. Every tween writes through a Bind callback,
 * either into a VisualEffect's exposed TurbulenceIntensity float or into the rotator's Speed. All
 * handles are collected in one CompositeMotionHandle so OnDisable can cancel them together. The
 * root effects start after InitialDelay and the tree effects TreeStartDelay later, with each
 * array's second and third entries staggered by TimeOffset1 and TimeOffset2.
 */
using Assets.TheDemo.Scripts.General;
using LitMotion;
using LitMotion.Extensions;
using UnityEngine;
using UnityEngine.VFX;

namespace Velocity.Demo.ASM26
{
    /// <summary>
    /// Ramps turbulence on three root effects and three tree effects, then ramps the rotator speed.
    /// Each enable starts fresh tweens from zero; disabling or destroying the object cancels the
    /// tweens still running.
    /// </summary>
    public class TreePortalsPart : MonoBehaviour
    {
        // Parameters to control
        [SerializeField] private float RootMaxTurbulence = 0.5f;
        [SerializeField] private float TreeMaxTurbulence = 10f;
        [SerializeField] private float TimeOffset1 = 1f;
        [SerializeField] private float TimeOffset2 = 2f;
        [SerializeField] private float RootTresholdDuration = 5f;
        [SerializeField] private float TreeTresholdDuration = 10f;
        [SerializeField] private float TreeStartDelay = 1.5f;
        [SerializeField] private float InitialDelay = 10f;
        [SerializeField] private float RotationDuration = 30f;
        [SerializeField] private float RotationSpeedEnd = 200f;
        [SerializeField] private float RotationStartDelay = 5f;
        [SerializeField] private AnimationCurve RotationSpeedCurve = AnimationCurve.Linear(0, 0, 1, 1);

        /// <summary>
        /// Each array needs at least three entries, because the tween callbacks read indexes 0 to 2
        /// directly.
        /// </summary>
        [SerializeField] private VisualEffect[] RootVfx;
        [SerializeField] private VisualEffect[] TreeVfx;
        [SerializeField] private RotateConstantlyAroundAxis Rotator;
        [SerializeField] private float RotationSpeedStart;

        private readonly CompositeMotionHandle _motions = new CompositeMotionHandle();

        public void OnEnable()
        {
            // Speed is reset before any tween runs, so re-enabling starts from RotationSpeedStart
            // rather than from the speed a cancelled tween left behind.
            Rotator.Speed = RotationSpeedStart;
            
            LMotion.Create(0f, RootMaxTurbulence, RootTresholdDuration)
                .WithDelay(InitialDelay)
                .Bind(x => RootVfx[0].SetFloat("TurbulenceIntensity", x))
                .AddTo(_motions);

            LMotion.Create(0f, RootMaxTurbulence, RootTresholdDuration)
                .WithDelay(TimeOffset1 + InitialDelay)
                .Bind(x => RootVfx[1].SetFloat("TurbulenceIntensity", x))
                .AddTo(_motions);

            LMotion.Create(0f, RootMaxTurbulence, RootTresholdDuration)
                .WithDelay(TimeOffset2 + InitialDelay)
                .Bind(x => RootVfx[2].SetFloat("TurbulenceIntensity", x))
                .AddTo(_motions);

            // With the defaults, the tree tweens begin at 11.5, 12.5 and 13.5 seconds, and the
            // root tweens at 10, 11 and 12.
            LMotion.Create(0f, TreeMaxTurbulence, TreeTresholdDuration)
                .WithDelay(TreeStartDelay + InitialDelay)
                .Bind(x => TreeVfx[0].SetFloat("TurbulenceIntensity", x))
                .AddTo(_motions);

            LMotion.Create(0f, TreeMaxTurbulence, TreeTresholdDuration)
                .WithDelay(TimeOffset1 + TreeStartDelay + InitialDelay)
                .Bind(x => TreeVfx[1].SetFloat("TurbulenceIntensity", x))
                .AddTo(_motions);

            LMotion.Create(0f, TreeMaxTurbulence, TreeTresholdDuration)
                .WithDelay(TimeOffset2 + TreeStartDelay + InitialDelay)
                .Bind(x => TreeVfx[2].SetFloat("TurbulenceIntensity", x))
                .AddTo(_motions);


            // The rotation tween does not use InitialDelay. It runs a 0-to-1 parameter through
            // RotationSpeedCurve, so with the defaults and a start speed of 0, the speed reaches
            // 100 halfway through at 20 seconds and 200 at 35 seconds.
            LMotion.Create(0f, 1f, RotationDuration)
                .WithDelay(RotationStartDelay)
                .Bind(x => Rotator.Speed = (RotationSpeedEnd * RotationSpeedCurve.Evaluate(x)) + RotationSpeedStart)
                .AddTo(_motions);
                
        }

        public void OnDisable()
        {
            // Cancelling leaves the effects and the rotator at whatever values the tweens last
            // wrote.
            _motions.Cancel();
        }

    }
}

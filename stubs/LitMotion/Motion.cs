// Stand-in for LitMotion's running motion (LitMotion): one started motion's timing, loops, delay and easing.
using System;
using LitMotion.Adapters;
using UnityEngine;

namespace LitMotion
{
    internal abstract partial class MotionBase
    {
        internal int Id;
        internal double Elapsed;       // seconds since Bind (summed in double, so N frames of dt reach N * dt)
        internal GameObject Link;      // AddTo(gameObject): the motion ends when it is destroyed
        internal Action OnComplete;

        protected float Duration;
        protected float Delay;
        protected bool SkipValuesDuringDelay;
        protected int Loops;
        protected LoopType LoopType;
        protected Ease Ease;

        internal bool LinkDestroyed => (object)Link != null && Link == null;

        // Writes the value for the given time since Bind (nothing while a skipped delay runs);
        // true when the time is past the last loop, having written the end value.
        internal bool ApplyAt(double time)
        {
            double t = time - Delay;
            if (t < 0)
            {
                if (!SkipValuesDuringDelay) Write(LoopProgress(0, 0f));
                return false;
            }
            if (Duration <= 0f || t >= (double)Duration * Loops)
            {
                ApplyEnd();
                return true;
            }
            int loop = Math.Min((int)(t / Duration), Loops - 1);
            Write(LoopProgress(loop, (float)Math.Min((t - (double)loop * Duration) / Duration, 1.0)));
            return false;
        }

        // The value at the end of the last loop.
        internal void ApplyEnd() => Write(LoopProgress(Math.Max(Loops, 1) - 1, 1f));

        // Position along fromValue -> toValue for a time fraction within one loop.
        private float LoopProgress(int loop, float fraction)
        {
            switch (LoopType)
            {
                case LoopType.Incremental: return EaseUtility.Evaluate(fraction, Ease) + loop;
                case LoopType.Yoyo: return EaseUtility.Evaluate(loop % 2 == 0 ? fraction : 1f - fraction, Ease);
                default: return EaseUtility.Evaluate(fraction, Ease);
            }
        }

        protected abstract void Write(float progress);
    }

    internal sealed partial class Motion<TValue, TAdapter> : MotionBase where TAdapter : struct, IMotionAdapter<TValue>
    {
        private readonly TValue fromValue;
        private readonly TValue toValue;
        private readonly Action<TValue> action;

        internal Motion(MotionBuilder<TValue, TAdapter> builder, Action<TValue> action)
        {
            fromValue = builder.FromValue;
            toValue = builder.ToValue;
            Duration = builder.Duration;
            Delay = builder.Delay;
            SkipValuesDuringDelay = builder.SkipValuesDuringDelay;
            Loops = builder.Loops;
            LoopType = builder.LoopType;
            Ease = builder.Ease;
            OnComplete = builder.OnComplete;
            this.action = action;
        }

        protected override void Write(float progress) => action(default(TAdapter).Evaluate(fromValue, toValue, progress));
    }
}

// Stand-in for LitMotion's MotionBuilder (LitMotion): collects a motion's settings; Bind starts it.
using System;
using LitMotion.Adapters;

namespace LitMotion
{
    public partial struct MotionBuilder<TValue, TAdapter> where TAdapter : struct, IMotionAdapter<TValue>
    {
        internal TValue FromValue;
        internal TValue ToValue;
        internal float Duration;
        internal Ease Ease;
        internal int Loops;
        internal LoopType LoopType;
        internal float Delay;
        internal bool SkipValuesDuringDelay;
        internal Action OnComplete;

        internal MotionBuilder(TValue fromValue, TValue toValue, float duration)
        {
            FromValue = fromValue;
            ToValue = toValue;
            Duration = duration;
            Ease = Ease.Linear;
            Loops = 1;
            LoopType = LoopType.Restart;
            Delay = 0f;
            SkipValuesDuringDelay = true;
            OnComplete = null;
        }

        public MotionBuilder<TValue, TAdapter> WithEase(Ease ease)
        {
            var builder = this;
            builder.Ease = ease;
            return builder;
        }

        /// <summary>
        /// In this stub a loops value of -1 ends the motion at once, because Duration * Loops is
        /// then negative; in LitMotion, -1 repeats forever.
        /// </summary>
        public MotionBuilder<TValue, TAdapter> WithLoops(int loops, LoopType loopType = LoopType.Restart)
        {
            var builder = this;
            builder.Loops = loops;
            builder.LoopType = loopType;
            return builder;
        }

        public MotionBuilder<TValue, TAdapter> WithDelay(float delay, DelayType delayType = DelayType.FirstLoop, bool skipValuesDuringDelay = true)
        {
            var builder = this;
            builder.Delay = delay;
            builder.SkipValuesDuringDelay = skipValuesDuringDelay;
            return builder;
        }

        public MotionBuilder<TValue, TAdapter> WithOnComplete(Action callback)
        {
            var builder = this;
            builder.OnComplete = callback;
            return builder;
        }

        // Starts the motion: action gets the value now and on every frame until the motion ends.
        public MotionHandle Bind(Action<TValue> action)
            => MotionScheduler.Start(new Motion<TValue, TAdapter>(this, action));
    }
}

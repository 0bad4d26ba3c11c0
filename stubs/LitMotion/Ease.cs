// Stand-in for LitMotion's Ease (LitMotion): the easing curves the project's motions use, evaluated for real.
using System;

namespace LitMotion
{
    public enum Ease
    {
        Linear, // a builder's ease until WithEase is called
        InOutSine,
        OutSine,
        OutQuad,
    }

    internal static partial class EaseUtility
    {
        // t in 0..1 -> eased 0..1 (0 and 1 are kept exactly).
        public static float Evaluate(float t, Ease ease)
        {
            switch (ease)
            {
                case Ease.InOutSine: return (float)(-(Math.Cos(Math.PI * t) - 1.0) / 2.0);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2.0);
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                default: return t;
            }
        }
    }
}

// Stand-in for LitMotion's LMotion (LitMotion): the entry point that starts building a motion.
using LitMotion.Adapters;
using UnityEngine;

namespace LitMotion
{
    public static partial class LMotion
    {
        public static MotionBuilder<float, FloatMotionAdapter> Create(float fromValue, float toValue, float duration)
            => new MotionBuilder<float, FloatMotionAdapter>(fromValue, toValue, duration);

        public static MotionBuilder<Vector2, Vector2MotionAdapter> Create(Vector2 fromValue, Vector2 toValue, float duration)
            => new MotionBuilder<Vector2, Vector2MotionAdapter>(fromValue, toValue, duration);

        public static MotionBuilder<Vector3, Vector3MotionAdapter> Create(Vector3 fromValue, Vector3 toValue, float duration)
            => new MotionBuilder<Vector3, Vector3MotionAdapter>(fromValue, toValue, duration);

        public static MotionBuilder<Color, ColorMotionAdapter> Create(Color fromValue, Color toValue, float duration)
            => new MotionBuilder<Color, ColorMotionAdapter>(fromValue, toValue, duration);
    }
}

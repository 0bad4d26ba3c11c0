// Stand-in for LitMotion's value adapters (LitMotion.Adapters): how each value type is interpolated.
using UnityEngine;

namespace LitMotion.Adapters
{
    // progress is the eased position along fromValue -> toValue; it runs past 1 for Incremental loops.
    public partial interface IMotionAdapter<TValue>
    {
        TValue Evaluate(TValue fromValue, TValue toValue, float progress);
    }

    public partial struct FloatMotionAdapter : IMotionAdapter<float>
    {
        public float Evaluate(float fromValue, float toValue, float progress)
            => fromValue + (toValue - fromValue) * progress;
    }

    public partial struct Vector2MotionAdapter : IMotionAdapter<Vector2>
    {
        public Vector2 Evaluate(Vector2 fromValue, Vector2 toValue, float progress)
            => new Vector2(fromValue.x + (toValue.x - fromValue.x) * progress,
                           fromValue.y + (toValue.y - fromValue.y) * progress);
    }

    public partial struct Vector3MotionAdapter : IMotionAdapter<Vector3>
    {
        public Vector3 Evaluate(Vector3 fromValue, Vector3 toValue, float progress)
            => new Vector3(fromValue.x + (toValue.x - fromValue.x) * progress,
                           fromValue.y + (toValue.y - fromValue.y) * progress,
                           fromValue.z + (toValue.z - fromValue.z) * progress);
    }

    public partial struct ColorMotionAdapter : IMotionAdapter<Color>
    {
        public Color Evaluate(Color fromValue, Color toValue, float progress)
            => new Color(fromValue.r + (toValue.r - fromValue.r) * progress,
                         fromValue.g + (toValue.g - fromValue.g) * progress,
                         fromValue.b + (toValue.b - fromValue.b) * progress,
                         fromValue.a + (toValue.a - fromValue.a) * progress);
    }
}

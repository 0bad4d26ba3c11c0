// Stand-in for LitMotion's binders (LitMotion.Extensions): Bind to a Unity component's property.
using LitMotion.Adapters;
using UnityEngine;
using UnityEngine.UI;

namespace LitMotion.Extensions
{
    public static partial class LitMotionTransformExtensions
    {
        public static MotionHandle BindToPositionX(this MotionBuilder<float, FloatMotionAdapter> builder, Transform target)
            => builder.Bind(x =>
            {
                var position = target.position;
                position.x = x;
                target.position = position;
            });

        public static MotionHandle BindToEulerAnglesZ(this MotionBuilder<float, FloatMotionAdapter> builder, Transform target)
            => builder.Bind(z =>
            {
                var eulerAngles = target.rotation.eulerAngles;
                eulerAngles.z = z;
                target.rotation = Quaternion.Euler(eulerAngles);
            });

        public static MotionHandle BindToLocalScale(this MotionBuilder<Vector3, Vector3MotionAdapter> builder, Transform target)
            => builder.Bind(x => target.localScale = x);
    }

    public static partial class LitMotionSpriteRendererExtensions
    {
        public static MotionHandle BindToColor(this MotionBuilder<Color, ColorMotionAdapter> builder, SpriteRenderer target)
            => builder.Bind(x => target.color = x);
    }

    public static partial class LitMotionUGUIExtensions
    {
        public static MotionHandle BindToSizeDelta(this MotionBuilder<Vector2, Vector2MotionAdapter> builder, RectTransform target)
            => builder.Bind(x => target.sizeDelta = x);

        public static MotionHandle BindToFillAmount(this MotionBuilder<float, FloatMotionAdapter> builder, Image target)
            => builder.Bind(x => target.fillAmount = x);
    }
}

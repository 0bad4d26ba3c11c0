/*
 * On each Space press, plays a 0.3 s out-quad punch on the sprite: the colour fades from red back
 * to its current colour, the scale drops from 2 to 1, and the Z rotation sweeps from 0 to 180
 * degrees. All three motions share one composite handle.
 */
using LitMotion;
using LitMotion.Extensions;

using UnityEngine;

namespace LitMotionSamples
{
    public class Sample_1_SpriteRenderer : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer target;
        /// <summary>
        /// This is null until the first press; after that it holds the previous press's three
        /// motions.
        /// </summary>
        private CompositeMotionHandle handles;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // The previous group is completed before target.color is read below, so the red
                // fade returns to the settled colour and not to a mid-fade tint.
                handles?.Complete();
                handles = new CompositeMotionHandle();

                LMotion.Create(Color.red, target.color, 0.3f)
                    .WithEase(Ease.OutQuad)
                    .BindToColor(target)
                    .AddTo(handles);

                LMotion.Create(Vector3.one * 2.0f, Vector3.one, 0.3f)
                    .WithEase(Ease.OutQuad)
                    .BindToLocalScale(target.transform)
                    .AddTo(handles);

                LMotion.Create(0, 180.0f, 0.3f)
                    .WithEase(Ease.OutQuad)
                    .BindToEulerAnglesZ(target.transform)
                    .AddTo(handles);
            }
        }
    }
}

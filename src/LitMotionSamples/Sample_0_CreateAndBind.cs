using LitMotion;
using LitMotion.Extensions;

using UnityEngine;
using UnityEngine.UI;

namespace LitMotionSamples
{
    /// <summary>
    /// All three motions start on Start and run five seconds together.
    /// </summary>
    public class Sample_0_CreateAndBind : MonoBehaviour
    {
        [SerializeField] private Transform targetTransform;
        [SerializeField] private SpriteRenderer targetSpriteRenderer;
        [SerializeField] private Text targetText;


        /// <summary>
        /// The text shows the raw float each frame, so decimals appear.
        /// </summary>
        private void Start()
        {
            // create motion (from: -5.0f, to: 5.0f, duration: 5 seconds)
            LMotion.Create(fromValue: -5.0f, toValue: 5.0f, duration: 5.0f)
                .BindToPositionX(target: targetTransform); // bind to x-axis position of transform

            // Colour is interpolated from red to blue, passing through mixed hues.
            LMotion.Create(
                fromValue: Color.red,
                toValue: Color.blue,
                duration: 5.0f
            ).BindToColor(target: targetSpriteRenderer); // bind to color of SpriteRenderer


            // create and bind
            LMotion.Create(fromValue: 0.0f, toValue: 10.0f, duration: 5.0f)
                .Bind(x => targetText.text = x.ToString());
        }
    }
}

/*
 * Slides the target's x position from -5 to 5 over two seconds with in-out sine easing. When the
 * motion finishes, the completion callback writes "Complete!" into the UI text.
 */
using LitMotion;
using LitMotion.Extensions;

using UnityEngine;
using UnityEngine.UI;

namespace LitMotionSamples
{
    public class Sample_0_Callback : MonoBehaviour
    {
        [SerializeField] private Transform target;
        [SerializeField] private Text text;

        private void Start()
        {
            LMotion.Create(fromValue: -5.0f, toValue: 5.0f, duration: 2.0f)
                .WithEase(Ease.InOutSine)
                .WithOnComplete(() => { text.text = "Complete!"; })
                .BindToPositionX(target);
        }
    }
}

/*
 * Fades a UI Image's alpha linearly over _fadeDuration seconds, toward 0 when fadeOut is set and
 * toward 1 otherwise. OnEnable sets alpha to the start value, so each enable replays the fade.
 * OnDisable sets it to the end value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Code.General
{
    public class OnAwakeFadeImageIn : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [Tooltip("If true, the image will fade out instead of fading in")]
        [SerializeField] private bool fadeOut = true;
        [SerializeField] private float _fadeDuration;

        private void OnEnable()
        {
            Color color = _image.color;
            if (fadeOut)
            {
                color.a = 1;
            }
            else
            {
                color.a = 0;
            }
            _image.color = color;
        }

        private void OnDisable()
        {
            Color color = _image.color;
            if (fadeOut)
            {
                color.a = 0;
            }
            else
            {
                color.a = 1;
            }
            _image.color = color;
        }

        void Update()
        {
            Color color = _image.color;
            if (fadeOut)
            {
                // Alpha moves by deltaTime / duration each frame; e.g. a 2-second fade at 60 fps
                // steps about 0.0083 per frame, and Clamp01 holds it at the end value.
                color.a = Mathf.Clamp01(color.a - Time.deltaTime / _fadeDuration);
            }
            else
            {
                color.a = Mathf.Clamp01(color.a + Time.deltaTime / _fadeDuration);
            }
            _image.color = color;
        }
    }
}

/*
 * Adds press and hover feedback to a UI button. Two small components forward EventSystem pointer
 * callbacks into UnityEvents, and the sample adds motions to those events in Start. Pressing
 * shrinks the button by 10 on each axis and releasing restores it, both over 0.08 s. Hovering
 * fills an image from the left, and leaving empties it toward the right, both over 0.1 s.
 */
using LitMotion;
using LitMotion.Extensions;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LitMotionSamples
{
    /// <summary>
    /// Relays pointer down and up from the EventSystem to UnityEvents that other code can add
    /// listeners to.
    /// </summary>
    public class ButtonEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEvent<PointerEventData> onPointerDown;
        public UnityEvent<PointerEventData> onPointerUp;

        public void OnPointerDown(PointerEventData eventData)
        {
            onPointerDown.Invoke(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            onPointerUp.Invoke(eventData);
        }
    }

    /// <summary>
    /// Relays pointer enter and exit the same way, for hover effects.
    /// </summary>
    public class HoverEventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEvent<PointerEventData> onPointerEnter;
        public UnityEvent<PointerEventData> onPointerExit;

        public void OnPointerEnter(PointerEventData eventData)
        {
            onPointerEnter.Invoke(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onPointerExit.Invoke(eventData);
        }
    }

    public class Sample_1_UI : MonoBehaviour
    {
        [Header("Button")]
        [SerializeField] private ButtonEventTrigger buttonTrigger;

        [Header("Hover")]
        [SerializeField] private HoverEventTrigger hoverTrigger;
        [SerializeField] private Image fillImage;

        private void Start()
        {
            // The direct cast requires the button to have a RectTransform, as UI objects do; any
            // other transform throws an InvalidCastException.
            var buttonTransform = (RectTransform)buttonTrigger.transform;
            // The size is captured once, so press and release always tween between the original
            // size and 10 less; a 160×30 button goes to 150×20 and back.
            var buttonSize = buttonTransform.sizeDelta;

            buttonTrigger.onPointerDown.AddListener(_ =>
            {
                LMotion.Create(buttonSize, buttonSize - new Vector2(10.0f, 10.0f), 0.08f)
                    .BindToSizeDelta(buttonTransform);
            });

            buttonTrigger.onPointerUp.AddListener(_ =>
            {
                LMotion.Create(buttonSize - new Vector2(10.0f, 10.0f), buttonSize, 0.08f)
                    .BindToSizeDelta(buttonTransform);
            });

            hoverTrigger.onPointerEnter.AddListener(_ =>
            {
                // With the origin on the left, the growing fill sweeps in from the left edge.
                fillImage.fillOrigin = (int)Image.OriginHorizontal.Left;
                LMotion.Create(0.0f, 1.0f, 0.1f)
                    .BindToFillAmount(fillImage);
            });

            hoverTrigger.onPointerExit.AddListener(_ =>
            {
                // With the origin on the right, the shrinking fill leaves the right side last.
                // Both fill motions start from fixed values (0 or 1), not from the current amount.
                fillImage.fillOrigin = (int)Image.OriginHorizontal.Right;
                LMotion.Create(1.0f, 0.0f, 0.1f)
                    .BindToFillAmount(fillImage);
            });
        }
    }
}

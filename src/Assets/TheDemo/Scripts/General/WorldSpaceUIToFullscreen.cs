/*
 * On Awake, sets the RectTransform's width to its height times the main camera's aspect ratio, so
 * the rect matches the screen's proportions.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    class WorldSpaceUIToFullscreen : MonoBehaviour
    {
        void Awake()
        {
            var trans = GetComponent<RectTransform>();
            float newWidth = trans.rect.height * Camera.main.aspect;
            trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
        }
    }
}

/*
 * Shows exactly one child of this object at a time: RefreshObjects deactivates every child and
 * then activates the one at _activeIndex. The left and right arrow keys step the index with
 * wraparound, and enabling the component reapplies the current choice. At least one child is
 * needed, because GetChild is indexed directly.
 */
using UnityEngine;

namespace Velocity.Code.Util
{
    public class ObjectSwitcher : MonoBehaviour
    {
        private int _activeIndex = 0;

        void Awake()
        {
        }

        void OnEnable()
        {
            RefreshObjects();
        }

        void RefreshObjects()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
            transform.GetChild(_activeIndex).gameObject.SetActive(true);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                _activeIndex--;
                if (_activeIndex < 0) _activeIndex = transform.childCount - 1;
                RefreshObjects();
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                _activeIndex++;
                if (_activeIndex >= transform.childCount) _activeIndex = 0;
                RefreshObjects();
            }

        }
    }
}

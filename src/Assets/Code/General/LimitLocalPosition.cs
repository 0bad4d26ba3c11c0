/*
 * Each frame, clamps this object's local position into the box from _min to _max, one axis at a
 * time; with the defaults, a local x of 150 becomes 100.
 */
using UnityEngine;

namespace Assets.Code.General
{
    internal class LimitLocalPosition : MonoBehaviour
    {
        [SerializeField] private Vector3 _min = new(-100, -100, -100);
        [SerializeField] private Vector3 _max = new(100,100,100);
        void Update(){
            // clamp local position
            Vector3 clampedPosition = transform.localPosition;
            clampedPosition.x = Mathf.Clamp(clampedPosition.x, _min.x, _max.x);
            clampedPosition.y = Mathf.Clamp(clampedPosition.y, _min.y, _max.y);
            clampedPosition.z = Mathf.Clamp(clampedPosition.z, _min.z, _max.z);
            transform.localPosition = clampedPosition;
        }
    }
}

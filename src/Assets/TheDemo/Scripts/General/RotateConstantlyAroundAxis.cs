/*
 * Turns the object Speed degrees per second about _axis. Multiplying on the left applies the turn
 * in world space.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public class RotateConstantlyAroundAxis : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _axis = Vector3.up;

        public float Speed = 90;

        void Update()
        {
            Quaternion rotationToApply = Quaternion.AngleAxis(Speed * Time.deltaTime, _axis);
            transform.rotation = rotationToApply * transform.rotation;
        }
    }
}

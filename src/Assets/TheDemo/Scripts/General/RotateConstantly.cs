/*
 * Each frame multiplies the rotation by an Euler step made of the per-second rates times frame
 * time. Multiplying on the right turns the object about its own local axes.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public class RotateConstantly : MonoBehaviour
    {
        [SerializeField] private float _x = 90;
        [SerializeField] private float _y = 90;
        [SerializeField] private float _z = 90;

        void Update()
        {
            // Create a rotation quaternion based on the Euler angles
            Quaternion rotationToApply = Quaternion.Euler(_x * Time.deltaTime, _y * Time.deltaTime, _z * Time.deltaTime);
            transform.rotation = transform.rotation * rotationToApply;
        }
    }
}

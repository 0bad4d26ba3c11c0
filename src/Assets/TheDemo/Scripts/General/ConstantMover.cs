/*
 * Moves the object each frame by _speed times frame time, so it travels _speed world units per
 * second.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    class ConstantMover : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _speed;

        private void Update()
        {
            transform.position += _speed * Time.deltaTime;
        }
    }
}

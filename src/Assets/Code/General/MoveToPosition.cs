/*
 * Pulls the world position toward _target each frame, first with a Lerp step scaled by _speed,
 * then with a SmoothDamp step whose velocity carries over in _velocity.
 */
using UnityEngine;

namespace Assets.Code.General
{
    internal class MoveToPosition : MonoBehaviour
    {
        public Vector3 _target;
        public float _speed = 2;
        public float _smoothTime = 0.5f;
        private Vector3 _velocity = Vector3.zero;

        private void Update()
        {
            transform.position = Vector3.Lerp(transform.position, _target, Time.deltaTime * _speed);
            transform.position = Vector3.SmoothDamp(transform.position, _target, ref _velocity, _smoothTime);
        }
    }
}

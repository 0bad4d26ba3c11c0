/*
 * Moves the object along _direction rotated by its local rotation, at a speed shaped by _curve in
 * a cycle that repeats _interval times per second.
 */
using UnityEngine;

namespace Assets.Code.General
{
    internal class MoveTowardsLocalDirectionWithCurve : MonoBehaviour
    {
        [SerializeField] private Vector3 _direction = Vector3.up;
        [SerializeField] private float _speed = 2f;
        [SerializeField] private AnimationCurve _curve = AnimationCurve.Linear(0,0,1,1);
        [SerializeField] private float _interval = 1;
        void Update()
        {
            // get direction relative to object rotation
            var rotationDirection = transform.localRotation * _direction;
            // The curve is sampled from 1 down to 0 in each cycle: with _interval 1 at time 2.25,
            // it is evaluated at 0.75.
            var velocity = _curve.Evaluate(1-(Time.time*_interval)%1) * Time.deltaTime * _speed;
            transform.localPosition += rotationDirection * velocity; 
        }
    }
}

/*
 * Sets the object's absolute position each frame to the orbit origin plus per-axis waves of time
 * scaled by _range: sine on x, negative cosine on y and cosine on z. Example at time 0: the
 * position is the origin plus (0, -range.y, range.z).
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public class OrbitMover : MonoBehaviour
    {
        [SerializeField] private Vector3 _range;
        [SerializeField] private Vector3 _speed;
        [SerializeField] private Vector3 _orbitOrigin;

        private void Update()
        {
            var sinX = Mathf.Sin(Time.time * _speed.x);
            var sinY = -Mathf.Cos(Time.time * _speed.y);
            var sinZ = Mathf.Cos(Time.time * _speed.z);

            var x = _range.x * sinX + _orbitOrigin.x;
            var y = _range.y * sinY + _orbitOrigin.y;
            var z = _range.z * sinZ + _orbitOrigin.z;

            transform.position = new Vector3(x, y, z);
        }
    }
}

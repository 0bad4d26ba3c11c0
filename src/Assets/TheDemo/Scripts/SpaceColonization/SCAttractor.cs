/*
 * A fixed point with an influence radius. IsInInfluenceRange is strict, so with range 2 a position
 * exactly 2 away is out of range.
 */
using System;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCAttractor
    {
        private float _influenceRange;

        private Vector3 _position;

        public Vector3 Position => _position;

        public SCAttractor(Vector3 position, float influenceRange)
        {
            _position = position;
            _influenceRange = influenceRange;
        }

        public bool IsInInfluenceRange(Vector3 position)
        {
            return Vector3.Distance(position, _position) < _influenceRange;
        }
    }
}

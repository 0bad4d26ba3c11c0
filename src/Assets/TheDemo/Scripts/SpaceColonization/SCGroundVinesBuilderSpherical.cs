/*
 * Moves the vines' sampling onto the surface of a sphere of radius _radius around the origin.
 * Attractors and, when there are several, roots are points on that surface, and _bounds is used
 * for neither.
 */
using System;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCGroundVinesBuilderSpherical : SCGroundVinesBuilder
    {
        [SerializeField]
        private float _radius = 25f;

        protected override Vector3 GetRandomPoint()
        {
            return UnityEngine.Random.onUnitSphere * _radius;
        }

        protected override Vector3 GetRandomRootPoint()
        {
            return GetRandomPoint();
        }
    }
}

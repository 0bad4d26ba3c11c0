/*
 * A tree builder variant that spreads attractors uniformly through an axis-aligned box and places
 * roots either at one fixed point or at random points on the box's floor. Both overrides empty and
 * refill the inherited lists on every call. Sampling goes through two virtual methods so that
 * subclasses can change the shape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCGroundVinesBuilder : SCTreeBuilder
    {
        [SerializeField]
        private Bounds _bounds = new Bounds(Vector3.zero, Vector3.one * 15f);

        [Tooltip("Number of rootnodes from which vines start to grow. If only one, then we place it in middle of grond level inside the bounds, otherwise we place them in random positions on bottom of the bounds.")]
        [SerializeField]
        private int _numberOfRootNodes = 1;

        protected override void GenerateAttractors()
        {
            if (_attractors == null)
            {
                _attractors = new List<SCAttractor>();
            }

            // The reused list is emptied, so each call replaces all earlier attractors.
            _attractors.Clear();

            for (var i = 0; i < _numAttractors; i++)
            {
                var attractorPosition = GetRandomPoint();

                _attractors.Add(new SCAttractor(attractorPosition, _attractorInfluenceDistance));
            }
        }

        protected virtual Vector3 GetRandomPoint()
        {
            return new Vector3(Random.Range(_bounds.min.x, _bounds.max.x),
                Random.Range(_bounds.min.y, _bounds.max.y),
                Random.Range(_bounds.min.z, _bounds.max.z));
        }

        /// <summary>
        /// A random point on the bottom face of the bounds.
        /// </summary>
        protected virtual Vector3 GetRandomRootPoint()
        {
            var point = GetRandomPoint();
            point.y = _bounds.min.y;
            return point;
        }

        protected override void GenerateInitialNodes()
        {
            if (_nodes == null)
            {
                _nodes = new List<SCNode>();
            }

            _nodes.Clear();

            // Zero or negative counts also take this branch, which gives one root at the inherited
            // _treeRootPosition rather than a point in the box.
            if (_numberOfRootNodes <= 1)
            {
                _nodes.Add(new SCNode(_treeRootPosition, -1, -1));
                return;
            }

            for (int i = 0; i < _numberOfRootNodes; i++)
            {
                // Roots are random points on the bottom of the box, as the tooltip says.
                var nodePosition = GetRandomRootPoint();
                _nodes.Add(new SCNode(nodePosition, -1, -1));
            }
        }
    }
}

/*
 * Seeds a single tree. GenerateAttractors scatters _numAttractors points through a ball of radius
 * _treeBoundsRange around the origin, and GenerateInitialNodes replaces the node list with one
 * root at _treeRootPosition. With the defaults the root at (0,25,0) lies on the top edge of the
 * ball, 25 units from the origin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCTreeBuilder : SpaceColonizationSystem
    {
        [SerializeField]
        protected int _numAttractors = 100;

        [SerializeField]
        protected float _treeBoundsRange = 25f;

        [SerializeField]
        protected Vector3 _treeRootPosition = new Vector3(0f, 25f, 0f);

        protected override void GenerateAttractors()
        {
            if (_attractors == null)
            {
                _attractors = new List<SCAttractor>();
            }

            _attractors.Clear();

            for (var i = 0; i < _numAttractors; i++)
            {
                var attractorPosition = UnityEngine.Random.insideUnitSphere * _treeBoundsRange;

                _attractors.Add(new SCAttractor(attractorPosition, _attractorInfluenceDistance));
            }
        }

        protected override void GenerateInitialNodes()
        {
            if (_nodes == null)
            {
                _nodes = new List<SCNode>();
            }

            _nodes.Clear();
            _nodes.Add(new SCNode(_treeRootPosition, -1, -1));
        }
    }
}

/*
 * One node of a growth graph kept in a flat list. It stores its position, its parent's list index
 * (-1 for a root), its children's indices, its depth, a cached child depth and the attractors
 * currently influencing it. Depth is fixed at construction as the parent's depth plus one, so
 * roots built with parent depth -1 sit at depth 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCNode
    {
        public List<int> ChildIndices => _childIndices;

        public Vector3 Position => _position;
        public IEnumerable<SCAttractor> InfluencingAttractors => _influencingAttractors;
        public int ParentIndex => _parentIndex;
        public int Depth => _depth;

        [SerializeField]
        private Vector3 _position;

        [SerializeField]
        private int _parentIndex;

        [SerializeField]
        private List<SCAttractor> _influencingAttractors = new List<SCAttractor>();

        [SerializeField]
        private List<int> _childIndices = new List<int>();

        [SerializeField]
        private int _depth;

        /// <summary>
        /// Stays -1 until SetChildDepth stores a value, and GetChildDepth returns this stored
        /// value.
        /// </summary>
        [SerializeField]
        private int _childDepth = -1;

        /// <summary>
        /// The child indices are copied into a new list, so adding children to the copy leaves the
        /// source unchanged; the copy's influencing attractors start empty.
        /// </summary>
        public SCNode(SCNode source)
        {
            _position = source._position;
            _parentIndex = source._parentIndex;
            _depth = source._depth;
            _childDepth = source._childDepth;
            _childIndices = new List<int>();
            _childIndices.AddRange(source._childIndices);
        }

        public SCNode(Vector3 position, int parentIndex, int parentDepth)
        {
            _position = position;
            _parentIndex = parentIndex;
            _depth = parentDepth + 1;
            _childDepth = -1;
        }

        public int GetChildDepth(int limitChildDepth = 100000, bool forceRecalculate = false)
        {
            return _childDepth;
        }

        public void ResetInfluencingAttractors()
        {
            _influencingAttractors.Clear();
        }

        public void AddInfluencingAttractor(SCAttractor attractor)
        {
            _influencingAttractors.Add(attractor);
        }

        /// <summary>
        /// Returns the child's position within this node's child list, not the child's node index.
        /// </summary>
        internal int AddChild(int childIndex)
        {
            _childIndices.Add(childIndex);
            return _childIndices.Count - 1;
        }

        internal int GetChildCount()
        {
            return _childIndices.Count;
        }

        internal void SetChildDepth(int childDepth)
        {
            _childDepth = childDepth;
        }
    }
}

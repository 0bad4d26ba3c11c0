/*
 * Feeds a list of SCNode to the MeshGenerator base. Generate stores the nodes and thickness
 * settings and then calls GenerateInternal, which relies on the overrides here for each node's
 * position, parent, thickness and visibility. Nodes refer to their parents by index into the same
 * list.
 */
using System.Collections.Generic;
using Assets.TheDemo.Scripts.General;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    public class SCMeshGenerator : MeshGenerator
    {
        private List<SCNode> _nodes;
        private int _renderDepthLimit;
        private float _thicknessDivider;
        private float _minThickness;
        private float _maxThickness;
        private int _maxNodeDepth;

        public void Generate(Mesh targetMesh, List<SCNode> nodes, float minThickness = 0.1f, float maxThickness = 1f, float thicknessDivider = 200f, int maxRenderDepth = 100000, int numVerticesPerNode = 12)
        {
            _nodes = nodes;
            _renderDepthLimit = maxRenderDepth;
            _thicknessDivider = thicknessDivider;
            _minThickness = minThickness;
            _maxThickness = maxThickness;
            GenerateInternal(targetMesh, numVerticesPerNode, nodes.Count);
        }

        /// <summary>
        /// The cap is the smaller of the caller's limit and the deepest node, e.g. limit 100 with a
        /// deepest node at 250 gives 100. The deepest depth is also kept for the thickness ratio.
        /// </summary>
        protected override int CalculateMaxRenderDepth()
        {
            var maxNodeDepth = 0;

            foreach (var node in _nodes)
            {
                maxNodeDepth = Mathf.Max(maxNodeDepth, node.Depth);
            }

            _maxNodeDepth = maxNodeDepth;
            return Mathf.Min(_renderDepthLimit, maxNodeDepth);
        }

        protected override float CalculateThickness(int nodeIndex)
        {
            var node = _nodes[nodeIndex];
            var childDepth = node.GetChildDepth(_maxRenderDepth);

            // A ratio below one while the growth is still partial, and one when every node has depth 0.
            var renderRatio = _maxNodeDepth > 0 ? (float)_maxRenderDepth / _maxNodeDepth : 1f;

            var restrictedChildDepth = Mathf.Max(0, _maxRenderDepth - node.Depth);
            // Example with _maxRenderDepth 100, deepest node 200 and divider 200: a node at depth
            // 40 with child depth 150 uses min(150, 60) = 60. Multiplied by 0.5 and divided by 200
            // this gives 0.15, and Lerp(0.1, 1, 0.15) is 0.235.
            var thicknessValue = Mathf.Min(childDepth, restrictedChildDepth) * renderRatio / _thicknessDivider;

            // A child depth still at -1 makes the value negative, which Clamp01 turns into the
            // minimum thickness.
            return Mathf.Lerp(_minThickness, _maxThickness, Mathf.Clamp01(thicknessValue));
        }

        protected override int GetParentIndex(int nodeIndex)
        {
            return _nodes[nodeIndex].ParentIndex;
        }

        protected override Vector3 GetParentPosition(int nodeIndex)
        {
            var parentIndex = GetParentIndex(nodeIndex);
            if (parentIndex < 0)
            {
                // Roots have no parent and report the origin instead.
                return Vector3.zero;
            }

            return _nodes[parentIndex].Position;
        }

        protected override Vector3 GetPosition(int nodeIndex)
        {
            return _nodes[nodeIndex].Position;
        }

        protected override bool IsValidNode(int nodeIndex)
        {
            // Nodes deeper than the render depth are left out, which is how a lower depth shows an
            // earlier stage of growth.
            return _nodes[nodeIndex].Depth <= _maxRenderDepth;
        }
    }
}

/*
 * Builds a tube mesh along a parent-linked set of nodes whose positions, parents, validity and
 * thickness a subclass supplies. GenerateInternal first places a ring of vertices around each
 * valid node and records each ring's vertex indices per node. Each ring faces its parent, or world
 * up for a root, and its radius is the node's thickness. A second pass stitches every valid node's
 * ring to its valid parent's ring. Both passes write into fixed arrays and counters that are
 * reused across calls, and the result replaces the mesh's contents.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.TheDemo.Scripts.General
{
    public abstract class MeshGenerator
    {
        /// <summary>
        /// Fixed buffers. Vertices are valid nodes times ring size, and indices are 6 times ring
        /// size per connected node, so the index array holds 6 times the vertex array. With 8
        /// points per ring, 250000 nodes fill both. Going past it throws.
        /// </summary>
        private int[] _indices = new int[12000000];
        private Vector3[] _vertices = new Vector3[2000000];
        /// <summary>
        /// Holds, per node, the vertex index of each ring slot from the latest pass. The lists
        /// persist between calls and are overwritten in place, so nodes that are invalid this pass
        /// keep stale entries. The stitching pass never reads those entries, because it checks
        /// validity first.
        /// </summary>
        private List<List<int>> _indicesPerNode = new List<List<int>>();
        /// <summary>
        /// Unit-circle template in the XZ plane, rebuilt only when the ring size changes.
        /// </summary>
        private List<Vector3> _shapePoints = new List<Vector3>();
        protected int _maxRenderDepth;
        private int _vertexIndex;
        /// <summary>
        /// Ring size the template was built for. Its starting value of 0 forces a build on the
        /// first call with a positive size.
        /// </summary>
        private int _prevPointCount;

        protected abstract int CalculateMaxRenderDepth();
        protected abstract float CalculateThickness(int nodeIndex);
        protected abstract Vector3 GetPosition(int nodeIndex);
        protected abstract Vector3 GetParentPosition(int nodeIndex);
        protected abstract int GetParentIndex(int nodeIndex);
        protected abstract bool IsValidNode(int nodeIndex);

        protected virtual void GenerateInternal(Mesh mesh, int numVerticesPerNode, int numNodes)
        {
            _vertexIndex = 0;
            int numPoints = numVerticesPerNode;
            _maxRenderDepth = CalculateMaxRenderDepth();

            if (_prevPointCount != numVerticesPerNode)
            {
                _prevPointCount = numVerticesPerNode;
                CalculateShapePoints(numVerticesPerNode);
            }

            for (int i = 0; i < numNodes; i++)
            {
                if (_indicesPerNode.Count <= i)
                {
                    _indicesPerNode.Add(new List<int>());
                }

                if (IsValidNode(i))
                {
                    float thickness = CalculateThickness(i);
                    int parentIndex = GetParentIndex(i);
                    // A root has no parent direction, so its ring stays flat in the XZ plane and
                    // faces up.
                    Vector3 parentDir = Vector3.up;
                    if (parentIndex >= 0)
                        parentDir = (GetParentPosition(i) - GetPosition(i)).normalized;

                    GenerateCircularVertices(GetPosition(i), thickness, parentDir, numPoints, _indicesPerNode[i]);
                }
            }

            // Counts index entries written, not triangles: each parent link adds 6 per ring slot.
            int triangleCount = 0;

            for (int i = 0; i < numNodes; i++)
            {
                if (IsValidNode(i))
                {
                    int parentIndex = GetParentIndex(i);
                    if (parentIndex >= 0 && IsValidNode(parentIndex))
                    {
                        var currentLayer = _indicesPerNode[i];
                        var prevLayer = _indicesPerNode[parentIndex];

                        // Slots j and j+1 on both rings form a quad that is split into two
                        // triangles, and the lines after the loop close the ring back to slot 0.
                        // Example with 4 slots: this loop builds quads (0,1), (1,2) and (2,3), and
                        // the wrap-around adds (3,0).
                        for (int j = 0; j < numPoints - 1; j++)
                        {
                            _indices[triangleCount++] = currentLayer[j];
                            _indices[triangleCount++] = prevLayer[j];
                            _indices[triangleCount++] = prevLayer[j + 1];

                            _indices[triangleCount++] = currentLayer[j];
                            _indices[triangleCount++] = prevLayer[j + 1];
                            _indices[triangleCount++] = currentLayer[j + 1];
                        }

                        _indices[triangleCount++] = currentLayer[numPoints - 1];
                        _indices[triangleCount++] = prevLayer[numPoints - 1];
                        _indices[triangleCount++] = prevLayer[0];

                        _indices[triangleCount++] = currentLayer[numPoints - 1];
                        _indices[triangleCount++] = prevLayer[0];
                        _indices[triangleCount++] = currentLayer[0];
                    }
                }
            }

            mesh.Clear();
            // Meshes with more than 65535 vertices switch to 32-bit indices, since 16-bit indices
            // stop at 65535.
            mesh.indexFormat = _vertexIndex > 65535
                ? IndexFormat.UInt32
                : IndexFormat.UInt16;
            // Only the first _vertexIndex vertices and triangleCount indices are used, so leftover
            // data later in the arrays is ignored.
            mesh.SetVertices(_vertices, 0, _vertexIndex);
            mesh.SetTriangles(_indices, 0, triangleCount, 0, true);
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
        }

        private void CalculateShapePoints(int numVertices)
        {
            _shapePoints.Clear();

            for (int i = 0; i < numVertices; i++)
            {
                // Example with 4 slots: angles 0, 90, 180 and 270 degrees give (0,0,1), (1,0,0),
                // (0,0,-1) and (-1,0,0).
                float angle = 360.0f * i / numVertices * Mathf.Deg2Rad;
                Vector3 pointOnVertice = new Vector3(Mathf.Sin(angle), 0.0f, Mathf.Cos(angle));
                _shapePoints.Add(pointOnVertice);
            }
        }

        private void GenerateCircularVertices(Vector3 center, float radius, Vector3 direction, int numVertices, List<int> indices)
        {
            // Turns the template's up normal onto the direction toward the parent, so the ring
            // lies across the branch before it is scaled and moved to the node.
            var directionToRoot = Quaternion.FromToRotation(Vector3.up, direction);

            for (int i = 0; i < numVertices; i++)
            {
                Vector3 pointOnVertice = _shapePoints[i];
                pointOnVertice *= radius;
                pointOnVertice = directionToRoot * pointOnVertice;
                pointOnVertice += center;

                _vertices[_vertexIndex++] = pointOnVertice;

                if (indices.Count <= i)
                {
                    indices.Add(_vertexIndex - 1);
                }
                else
                {
                    indices[i] = _vertexIndex - 1;
                }
            }
        }
    }
}

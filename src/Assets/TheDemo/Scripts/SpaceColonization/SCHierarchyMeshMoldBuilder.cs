/*
 * Seeds a space colonization system from the mesh surfaces under a chosen GameObject. Each
 * MeshFilter found contributes _numAttractors attractors, so three filters with the default 100
 * give 300. Roots come from the start transforms when any are set; otherwise they are random
 * surface points on randomly chosen filters. Sampling picks a triangle, blends its corners with
 * random weights and maps the result to world space through the filter's transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCHierarchyMeshMoldBuilder : SpaceColonizationSystem
    {
        [Tooltip("Root for hierarchy. Will go through all meshes inside this hierarchy and use them as source for attractors")]
        [SerializeField]
        private GameObject _hierarchyRoot;
        
        [Tooltip("Nodes used for starting the growth. If none, then we use random points on mesh surface. ")]
        [SerializeField]
        private Transform[] _startNodes;
        
        [SerializeField]
        private float _meshSizeMultiplier = 1f;

        [SerializeField]
        private int _numAttractors = 100;
        
        [SerializeField]
        private int _numInitialNodes = 4;

        [Tooltip(
             "Percentage (1 = 100%) of mesh height that is considered as bottom, where we place initial nodes. 0.1 = 10% of height from bottom is considered as bottom. ")]
        [SerializeField]
        private float _bottomHeightTreshold = 0.1f;

        protected override void GenerateAttractors()
        {
            if (_attractors == null)
            {
                _attractors = new List<SCAttractor>();
            }

            _attractors.Clear();

            // With no root the attractor list is left empty rather than null.
            if (_hierarchyRoot == null)
            {
                return;
            }

            // The result includes a MeshFilter on the root itself and, by default, only active
            // objects.
            var meshFilters = _hierarchyRoot.GetComponentsInChildren<MeshFilter>();
            foreach (var meshFilter in meshFilters)
            {
                var mesh = meshFilter.sharedMesh;

                for (var i = 0; i < _numAttractors; i++)
                {
                    // Sampled from the shared mesh: MeshFilter.mesh would make an instance copy
                    // of it for each filter.
                    var attractorPosition = GetRandomPointOnMeshSurface(mesh,
                        meshFilter.gameObject.transform);
                    _attractors.Add(new SCAttractor(attractorPosition, _attractorInfluenceDistance));
                }
            }
        }

        protected override void GenerateInitialNodes()
        {
            if (_nodes == null)
            {
                _nodes = new List<SCNode>();
            }

            _nodes.Clear();

            // Without start nodes, the roots are random points on the hierarchy's mesh surfaces.
            if (_startNodes == null || _startNodes.Length == 0)
            {
                // Without a root there are no meshes, as for the attractors.
                if (_hierarchyRoot == null)
                    return;

                var meshFilters = _hierarchyRoot.GetComponentsInChildren<MeshFilter>();
                // The loop stops at once when no filters exist. Random.Range has an exclusive
                // upper bound, so any filter can be drawn, and drawn more than once.
                for (var i = 0; i < _numInitialNodes && meshFilters.Length > 0; i++)
                {
                    var meshFilter = meshFilters[UnityEngine.Random.Range(0, meshFilters.Length)];
                    _nodes.Add(new SCNode(GetRandomPointOnMeshSurface(meshFilter.sharedMesh, meshFilter.transform), -1, -1));
                }

                return;
            }

            // Every start transform becomes a root at its world position.
            foreach (var startNode in _startNodes)
            {
                _nodes.Add(new SCNode(startNode.position, -1, -1));
            }
        }

        private Vector3 GetRandomPointOnMeshSurface(Mesh mesh, Transform meshTransform)
        {
            var triangles = mesh.triangles;
            var vertices = mesh.vertices;

            // triangles holds three vertex indices per triangle, so Length / 3 is the triangle
            // count; every triangle is equally likely whatever its area.
            var triangleIndex = UnityEngine.Random.Range(0, triangles.Length / 3);

            var triangleVertices = new Vector3[3];
            triangleVertices[0] = vertices[triangles[triangleIndex * 3]];
            triangleVertices[1] = vertices[triangles[triangleIndex * 3 + 1]];
            triangleVertices[2] = vertices[triangles[triangleIndex * 3 + 2]];

            // Scaling happens in mesh space before TransformPoint, so with multiplier 2 a corner
            // at (1,0,0) becomes (2,0,0) and the transform's own scale, rotation and position
            // apply afterwards.
            triangleVertices[0] *= _meshSizeMultiplier;
            triangleVertices[1] *= _meshSizeMultiplier;
            triangleVertices[2] *= _meshSizeMultiplier;

            var randomBarycentricCoords = new Vector3(UnityEngine.Random.value,
                UnityEngine.Random.value,
                UnityEngine.Random.value);

            // Dividing by the sum makes the weights add to 1, e.g. (1, 1, 2) becomes (0.25, 0.25,
            // 0.5), so the point is a blend of the corners inside the triangle.
            randomBarycentricCoords /=
                randomBarycentricCoords.x + randomBarycentricCoords.y + randomBarycentricCoords.z;

            var point = triangleVertices[0] * randomBarycentricCoords.x +
                        triangleVertices[1] * randomBarycentricCoords.y +
                        triangleVertices[2] * randomBarycentricCoords.z;

            return meshTransform.TransformPoint(point);
        }
    }
}

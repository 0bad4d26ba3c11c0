/*
 * Seeds a space colonization system from one mesh asset. Attractors are random points on its
 * triangles, and roots are random points set onto a horizontal plane near the mesh's bottom. All
 * points stay in the mesh's own space, scaled by _meshSizeMultiplier, and no transform is applied.
 * Both samplers pick a triangle by index and blend its corners with normalized random weights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCMeshMoldBuilder : SpaceColonizationSystem
    {
        [SerializeField]
        private Mesh _mesh;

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

            // Clearing the reused list means each call replaces the previous attractors.
            _attractors.Clear();

            for (var i = 0; i < _numAttractors; i++)
            {
                var attractorPosition = GetRandomPointOnMeshSurface();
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
            
            // Every root gets the same y, so the roots form a flat layer whose x and z follow
            // triangles anywhere on the mesh.
            for (var i = 0; i < _numInitialNodes; i++)
            {
                _nodes.Add(new SCNode(GetRandomPointOnMeshSurfaceBottom(), -1, -1));
            }
        }
        
        private Vector3 GetRandomPointOnMeshSurfaceBottom()
        {
            var triangles = _mesh.triangles;
            var vertices = _mesh.vertices;

            // Any triangle can be chosen, including side and top faces, but only its x and z reach
            // the result.
            var triangleIndex = UnityEngine.Random.Range(0, triangles.Length / 3);

            var triangleVertices = new Vector3[3];
            triangleVertices[0] = vertices[triangles[triangleIndex * 3]];
            triangleVertices[1] = vertices[triangles[triangleIndex * 3 + 1]];
            triangleVertices[2] = vertices[triangles[triangleIndex * 3 + 2]];

            triangleVertices[0] *= _meshSizeMultiplier;
            triangleVertices[1] *= _meshSizeMultiplier;
            triangleVertices[2] *= _meshSizeMultiplier;

            var randomBarycentricCoords = new Vector3(UnityEngine.Random.value,
                UnityEngine.Random.value,
                UnityEngine.Random.value);

            // The weights are scaled to sum to 1, e.g. (1, 1, 2) becomes (0.25, 0.25, 0.5), so the
            // blended x and z fall inside the triangle's outline seen from above.
            randomBarycentricCoords /=
                randomBarycentricCoords.x + randomBarycentricCoords.y + randomBarycentricCoords.z;

            // Example: bounds from y -1 to 3 with threshold 0.1 give y = -0.6 at multiplier 1. The
            // bounds are scaled like x and z.
            var yValue = (_mesh.bounds.min.y + _mesh.bounds.size.y * _bottomHeightTreshold) * _meshSizeMultiplier;
            
            return new Vector3(triangleVertices[0].x * randomBarycentricCoords.x +
                        triangleVertices[1].x * randomBarycentricCoords.y +
                        triangleVertices[2].x * randomBarycentricCoords.z, 
                    yValue,
                    triangleVertices[0].z * randomBarycentricCoords.x +
                        triangleVertices[1].z * randomBarycentricCoords.y +
                        triangleVertices[2].z * randomBarycentricCoords.z);
        }
        
        private Vector3 GetRandomPointOnMeshSurface()
        {
            var triangles = _mesh.triangles;
            var vertices = _mesh.vertices;

            var triangleIndex = UnityEngine.Random.Range(0, triangles.Length / 3);

            var triangleVertices = new Vector3[3];
            triangleVertices[0] = vertices[triangles[triangleIndex * 3]];
            triangleVertices[1] = vertices[triangles[triangleIndex * 3 + 1]];
            triangleVertices[2] = vertices[triangles[triangleIndex * 3 + 2]];

            triangleVertices[0] *= _meshSizeMultiplier;
            triangleVertices[1] *= _meshSizeMultiplier;
            triangleVertices[2] *= _meshSizeMultiplier;

            var randomBarycentricCoords = new Vector3(UnityEngine.Random.value,
                UnityEngine.Random.value,
                UnityEngine.Random.value);

            randomBarycentricCoords /=
                randomBarycentricCoords.x + randomBarycentricCoords.y + randomBarycentricCoords.z;

            // No transform is applied, so with multiplier 3 a corner at (1,0,0) gives (3,0,0) in
            // mesh space.
            return triangleVertices[0] * randomBarycentricCoords.x +
                   triangleVertices[1] * randomBarycentricCoords.y +
                   triangleVertices[2] * randomBarycentricCoords.z;
        }
    }
}

/*
 * Serializable data for procedural structures: a branch graph of nodes and edges linked by list
 * indices, strands that run through the graph as sampled curves, and ordered point paths, plus the
 * width settings a graph carries. Index fields that default to -1 point outside every list until
 * they are assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.ProceduralStructures
{
    [Serializable]
    public class ProceduralBranchWidthSettings
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under the old names MinRadius, MaxRadius,
        /// TargetRadius and RadiusExponent load into the renamed fields.
        /// </summary>
        [FormerlySerializedAs("MinRadius")]
        public float MinStructuralRadius = 0.025f;
        [FormerlySerializedAs("MaxRadius")]
        public float MaxStructuralRadius = 0.2f;
        public float StructuralRadiusScale = 1f;
        public float TipDemand = 1f;
        [FormerlySerializedAs("RadiusExponent")]
        public float DemandRadiusExponent = 2f;

        /// <summary>
        /// Copies all five values into a new object; CloneBranchGraph uses this so a cloned graph
        /// never shares settings with its source.
        /// </summary>
        public ProceduralBranchWidthSettings Clone()
        {
            return new ProceduralBranchWidthSettings
            {
                MinStructuralRadius = MinStructuralRadius,
                MaxStructuralRadius = MaxStructuralRadius,
                StructuralRadiusScale = StructuralRadiusScale,
                TipDemand = TipDemand,
                DemandRadiusExponent = DemandRadiusExponent
            };
        }
    }

    [Serializable]
    public class ProceduralBranchNode
    {
        public Vector3 Position;
        public Vector3 Tangent = Vector3.up;
        public Quaternion Rotation = Quaternion.identity;
        public int ParentIndex = -1;
        /// <summary>
        /// Holds indices into the graph's Nodes list.
        /// </summary>
        public List<int> ChildIndices = new();
        public int GenerationStep = -1;
        public int DepthFromRoot;
        public int DepthToLeaf;
        public float DistanceFromRoot;
        public float SubtreeMass = 1f;
        public float SupportedDemand = 1f;
        [FormerlySerializedAs("TargetRadius")]
        public float StructuralRadius;
        public float Radius;
        public Color Color = Color.white;
    }

    [Serializable]
    public class ProceduralBranchEdge
    {
        public int StartNodeIndex;
        public int EndNodeIndex;
        public int GenerationStep;
        public float Length;
        public float RadiusStart;
        public float RadiusEnd;
        public Color Color = Color.white;
    }

    [Serializable]
    public class ProceduralBranchGraph
    {
        /// <summary>
        /// Each graph owns its own settings object by default.
        /// </summary>
        public ProceduralBranchWidthSettings WidthSettings = new ProceduralBranchWidthSettings();
        public List<ProceduralBranchNode> Nodes = new();
        public List<ProceduralBranchEdge> Edges = new();

        /// <summary>
        /// Starts at 0, so the result is never negative. Nodes at steps 3, 7 and -1 give 7, while
        /// an empty graph or one whose nodes are all -1 gives 0. Every node is scanned on each
        /// read.
        /// </summary>
        public int MaxGenerationStep
        {
            get
            {
                var maxStep = 0;
                foreach (var node in Nodes)
                {
                    maxStep = Mathf.Max(maxStep, node.GenerationStep);
                }

                return maxStep;
            }
        }
    }

    [Serializable]
    public class ProceduralBranchStrandSample
    {
        /// <summary>
        /// Index of the graph node this sample was taken from.
        /// </summary>
        public int NodeIndex = -1;
        public Vector3 Position;
        public Vector3 Tangent = Vector3.up;
        public Quaternion Rotation = Quaternion.identity;
        public float Radius;
        public int GenerationStep;
        public float DistanceFromStrandStart;
        public float DistanceFromRoot;
        public Color Color = Color.white;
    }

    [Serializable]
    public class ProceduralBranchStrand
    {
        public int StrandIndex = -1;
        public int ParentStrandIndex = -1;
        public int StartNodeIndex = -1;
        public int EndNodeIndex = -1;
        public float Length;
        public List<int> ChildStrandIndices = new();
        public List<ProceduralBranchStrandSample> Samples = new();
    }

    [Serializable]
    public class ProceduralBranchStrandSet
    {
        public List<ProceduralBranchStrand> Strands = new();
    }

    [Serializable]
    public class ProceduralPathPoint
    {
        public Vector3 Position;
        /// <summary>
        /// Path points default to a forward tangent, while branch nodes and strand samples default
        /// to up.
        /// </summary>
        public Vector3 Tangent = Vector3.forward;
        public Quaternion Rotation = Quaternion.identity;
        public int OrderIndex;
        public int GenerationStep;
        public float Radius;
        public Color Color = Color.white;
    }

    [Serializable]
    public class ProceduralPointPath
    {
        /// <summary>
        /// Marks the path as closed; the point list itself does not repeat the first point.
        /// </summary>
        public bool Closed;
        public List<ProceduralPathPoint> Points = new();
    }
}

/*
 * Turns a procedural branch graph, or a space-colonization node asset converted into one, into
 * connection records and uploads them to a new structured GraphicsBuffer. Each call allocates a
 * buffer that this class never releases. LastConnectionCount records how many of its entries hold
 * real data.
 */
using System;
using System.Collections.Generic;
using Assets.Code.ProceduralStructures;
using Assets.TheDemo.Scripts.SpaceColonization;
using ProceduralStructures.Core;
using UnityEngine;

namespace Assets.Code.VFX
{
    public class NodeGraphToGraphicsBuffer
    {
        public ProceduralBranchVfxSamplingSettings SamplingSettings { get; set; } =
            ProceduralBranchVfxSamplingSettings.Default;

        public int LastConnectionCount { get; private set; }

        public GraphicsBuffer LoadVFXNodes(SCNodeGraphAsset asset)
        {
            ProceduralBranchGraph graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(asset.Nodes);
            // Requests the full growth range, 0 to 1.
            return LoadVFXNodes(graph, 0f, 1f);
        }

        public GraphicsBuffer LoadVFXNodes(
            ProceduralBranchGraph graph,
            float normalizedGrowthMin,
            float normalizedGrowthMax)
        {
            var connections = ProceduralBranchVfxConnectionBuilder.BuildConnections(
                graph,
                normalizedGrowthMin,
                normalizedGrowthMax,
                SamplingSettings);

            LastConnectionCount = connections.Count;
            return CreateGraphicsBuffer(connections);
        }

        public GraphicsBuffer CreateGraphicsBuffer(List<VFXNodeConnection> nodes)
        {
            // A GraphicsBuffer needs at least one element, so an empty list still yields a
            // one-element buffer with no data written; LastConnectionCount, 0 in that case, tells
            // consumers how many elements to read.
            int count = Mathf.Max(1, nodes.Count);
            GraphicsBuffer buffer =
                new GraphicsBuffer(GraphicsBuffer.Target.Structured, count, VFXNodeConnection.GetSize());

            if (nodes.Count > 0)
            {
                buffer.SetData(nodes);
            }

            return buffer;
        }
    }
}

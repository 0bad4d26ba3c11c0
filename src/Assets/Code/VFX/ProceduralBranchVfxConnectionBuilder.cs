/*
 * Builds per-edge connection data for branch VFX by handing a Unity-side branch graph to the
 * engine-independent core builder and converting its results back to Unity types.
 * BuildConnectionData does the round trip: it bakes the graph, converts it with
 * ProceduralBranchVfxCoreAdapter, runs the core builder with the growth range and sampling
 * settings, and converts each result. BuildConnections then repacks those results into the
 * VFXNodeConnection structs that GPU buffers take.
 */
using System;
using System.Collections.Generic;
using Assets.Code.ProceduralStructures;
using Color = UnityEngine.Color;

namespace Assets.Code.VFX
{
    public static class ProceduralBranchVfxConnectionBuilder
    {
        public static List<ProceduralBranchVfxConnectionData> BuildConnectionData(
            ProceduralBranchGraph graph,
            float normalizedGrowthMin,
            float normalizedGrowthMax,
            global::ProceduralStructures.Core.ProceduralBranchVfxSamplingSettings settings)
        {
            var connectionData = new List<ProceduralBranchVfxConnectionData>();
            // A null graph yields an empty list instead of an exception.
            if (graph == null)
            {
                return connectionData;
            }

            // Baking comes before conversion, so the core copy reflects the graph as it stands
            // after baking.
            ProceduralStructureBaker.BakeBranchGraph(graph);

            var coreConnections = global::ProceduralStructures.Core.ProceduralBranchVfxConnectionBuilder.BuildConnectionData(
                ProceduralBranchVfxCoreAdapter.ToCoreGraph(graph),
                normalizedGrowthMin,
                normalizedGrowthMax,
                settings);

            // Sized up front so the list does not regrow while copying.
            connectionData.Capacity = coreConnections.Count;
            foreach (var connection in coreConnections)
            {
                connectionData.Add(ProceduralBranchVfxCoreAdapter.ToUnityConnectionData(connection));
            }

            return connectionData;
        }

        public static List<VFXNodeConnection> BuildConnections(
            ProceduralBranchGraph graph,
            float normalizedGrowthMin,
            float normalizedGrowthMax,
            global::ProceduralStructures.Core.ProceduralBranchVfxSamplingSettings settings)
        {
            var connectionData = BuildConnectionData(graph, normalizedGrowthMin, normalizedGrowthMax, settings);
            var nodes = new List<VFXNodeConnection>(connectionData.Count);

            foreach (var connection in connectionData)
            {
                // Field-by-field copy, one output per connection in the same order.
                nodes.Add(new VFXNodeConnection
                {
                    Start = connection.Start,
                    End = connection.End,
                    StartMaxThickness = connection.StartMaxThickness,
                    EndMaxThickness = connection.EndMaxThickness,
                    StartCurrentThickness = connection.StartCurrentThickness,
                    EndCurrentThickness = connection.EndCurrentThickness,
                    IsLeafNow = connection.IsLeafNow,
                    IsLeafFinal = connection.IsLeafFinal,
                    Color = connection.Color
                });
            }

            return nodes;
        }
    }
}

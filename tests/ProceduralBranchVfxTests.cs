using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Assets.Code.ProceduralStructures;
using Assets.Code.VFX;
using Assets.TheDemo.Scripts.SpaceColonization;
using Example;
using UnityEngine;
using UnityEngine.VFX;
using Xunit;
using static Tests.ProceduralStructureTests;
using CoreSampler = ProceduralStructures.Core.ProceduralBranchVfxEdgeSampler;
using Settings = ProceduralStructures.Core.ProceduralBranchVfxSamplingSettings;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>The VFX side: data providers, buffer provider and binder, edge samplers and connection builders.</summary>
    public class ProceduralBranchVfxTests
    {
        /// <summary>Chain 0 -> 1 -> 2 with a second leaf 3 off node 1 (steps 0, 1, 2, 2).</summary>
        private static ProceduralBranchGraph Fork() => Graph((0, 0, 0, -1), (0, 1, 0, 0), (0, 2, 0, 1), (1, 2, 0, 1));

        /// <summary>
        /// The min and max growth are given swapped (0.8, 0.3), and the expected count below is
        /// sampled over 0.3 to 0.8, so the provider has to order the window itself.
        /// </summary>
        [Fact]
        public void Data_provider_fills_the_effect_from_its_graph_after_a_queued_refresh()
        {
            var output = Host.Run("+Tree", "ProceduralLSystemGraphProviderComponent", "VisualEffect", ":SetFloat=LeafSizeMultiplier;0",
                                  "ProceduralBranchVFXDataProvider", "_vfx=#Tree", "_normalizedGrowthMin=0.8", "_normalizedGrowthMax=0.3", "@1");
            Assert.Contains("ProceduralBranchVFXDataProvider OnEnable done", output);
            var graph = ProceduralStructureCloneUtility.CloneBranchGraph(Field<ProceduralBranchGraph>(Get<ProceduralLSystemGraphProviderComponent>("Tree"), "_graph"));
            int visible = ProceduralBranchVfxEdgeSampler.SampleVisibleEdges(graph, 0.3f, 0.8f, Settings.Default).Count;
            // The window must cut the tree: at least one edge shows, but not all of them.
            Assert.InRange(visible, 1, graph.Edges.Count - 1);

            string vfx = Get<VisualEffect>("Tree").ToString();
            // A stride of 64 is the VFXNodeConnection size, and nonZero equal to count means every
            // record in the buffer holds data.
            Assert.Contains($"NodeConnections=GraphicsBuffer Structured count={visible} stride=64 nonZero={visible}", vfx);
            // The effect starts with 0 here, so 1.5 proves the provider wrote its own value.
            Assert.Contains("LeafSizeMultiplier=1.5", vfx);
            Assert.DoesNotContain("TrunkColor", vfx);
            // The queued refresh must reinitialise the effect exactly once.
            Assert.Contains("reinits=1", vfx);
        }

        [Fact]
        public void Node_data_provider_sends_the_asset_nodes_connections_to_the_effect()
        {
            Host.Run(With(new[] { "+Fx", "VisualEffect", "VFXNodeDataProvider", "_vfx=#Fx" }, With(ChainAsset, "@1")));
            var provider = GameObject.Find("Fx").GetComponents<MonoBehaviour>().Single(m => m.GetType().Name == "VFXNodeDataProvider");

            var buffer = (GraphicsBuffer)provider.GetType().GetMethod("GetNodeConnectionBuffer").Invoke(provider, null);
            // The asset's connections arrive in order; the second one starts at the chain's middle
            // node and ends at a leaf.
            Assert.Equal(2, buffer.count);
            Assert.Contains("NodeConnections=GraphicsBuffer Structured count=2 stride=64", Get<VisualEffect>("Fx").ToString());
            var data = new VFXNodeConnection[2];
            buffer.GetData(data);
            Assert.Equal((Vector3.up, new Vector3(0, 2, 0)), (data[1].Start, data[1].End));
            Assert.Equal(1u, data[1].IsLeafFinal);
        }

        [Fact]
        public void Buffer_provider_and_binder_hand_the_exported_data_asset_to_the_effect()
        {
            Host.Run("+Tree", "ProceduralLSystemGraphProviderComponent", "ProceduralStructureAssetExporterComponent",
                     "_targetAsset=new", "_vfxDataAsset=new", ":SaveToAssignedOrCreateAsset",
                     "+Tree/Fx", "VisualEffect", ":SetInt=ConnectionCount;0", "ProceduralBranchVFXBufferProvider", "ProceduralBranchVFXBufferBinder", "@1");
            var fx = Get<VisualEffect>("Fx");
            Assert.DoesNotContain("NodeConnections", fx.ToString()); // no data asset yet: left unbound

            var data = Field<ProceduralBranchVFXDataAsset>(Get<ProceduralStructureAssetExporterComponent>("Tree"), "_vfxDataAsset");
            var provider = Get<ProceduralBranchVFXBufferProvider>("Fx");
            provider.Configure(data);
            Get<ProceduralBranchVFXBufferBinder>("Fx").Bind();
            int count = data.ConnectionCount;
            Assert.Contains($"ConnectionCount={count}", fx.ToString());
            // The record buffer uses its own 56-byte stride, not the 64 of VFXNodeConnection.
            Assert.Contains($"NodeConnections=GraphicsBuffer Structured count={count} stride=56", fx.ToString());
            Assert.DoesNotContain("MaxGenerationStep", fx.ToString());

            var records = new ProceduralBranchVFXConnectionRecord[count];
            provider.Buffer.GetData(records);
            Assert.Equal(data.Connections, records);
            // EnsureBuffer hands back the existing buffer while it is valid instead of making a
            // new one.
            Assert.Same(provider.Buffer, provider.EnsureBuffer());
            var first = provider.Buffer;
            provider.RebuildBuffer();
            // Rebuilding releases the old buffer, so anyone still holding it sees an invalid
            // buffer.
            Assert.False(first.IsValid());
            // The declared size must equal the marshalled layout, or the buffer stride and the
            // struct would disagree.
            Assert.Equal(Marshal.SizeOf<ProceduralBranchVFXConnectionRecord>(), ProceduralBranchVFXConnectionRecord.GetSize());
        }

        [Fact]
        public void Core_sampler_shows_edges_in_the_growth_window_with_a_moving_tip()
        {
            var core = ProceduralBranchVfxCoreAdapter.ToCoreGraph(Fork());
            // All three edges of Fork show over the full window; an empty window at 0 shows none.
            Assert.Equal(3, CoreSampler.SampleVisibleEdges(core, 0f, 1f, Settings.Default).Count);
            Assert.Empty(CoreSampler.SampleVisibleEdges(core, 0f, 0f, Settings.Default));

            // Normalized 0.5 is step 0.5: the first edge is half grown and is the only tip.
            var half = Assert.Single(CoreSampler.SampleVisibleEdges(core, 0f, 0.5f, Settings.Default));
            // The end is cut halfway along the 0 -> 1 edge.
            Assert.Equal(0.5f, half.End.Y, 5);
            // The edge is a tip now, but it is not a final leaf because node 1 has children.
            Assert.Equal((1u, 0u), (half.IsLeafNow, half.IsLeafFinal));
            Assert.True(half.EndCurrentThickness < half.EndMaxThickness);

            // A window from 0.9 shows only the edges of the last step, grown to full thickness.
            var last = CoreSampler.SampleVisibleEdges(core, 0.9f, 1f, Settings.Default);
            // With max step 2, normalized n maps to step 3n - 1, so 0.9 gives 1.7 and the step-1
            // edge falls outside the window.
            Assert.Equal(2, last.Count);
            Assert.All(last, e => Assert.Equal((1u, 1u), (e.IsLeafNow, e.IsLeafFinal)));
            Assert.All(last, e => Assert.Equal(e.EndMaxThickness, e.EndCurrentThickness, 6));
            // Once its children are grown, the first edge is no longer a tip.
            Assert.Equal(0u, CoreSampler.SampleVisibleEdges(core, 0f, 1f, Settings.Default)[0].IsLeafNow);
        }

        [Fact]
        public void Sampler_thickness_matches_the_branch_mesh_rings_at_the_same_growth()
        {
            var graph = Graph((0, 0, 0, -1), (0, 1, 0, 0), (0, 2, 0, 1));
            graph.WidthSettings.StructuralRadiusScale = 3;
            var mesh = new Mesh();
            // Step 1.5 (normalized 2.5 / 3): nodes 0 and 1 have rings (10 vertices each); edge 1 -> 2 ends in a tip ring.
            new ProceduralBranchMeshGenerator().Generate(mesh, graph, 1.5f);
            var samples = ProceduralBranchVfxEdgeSampler.SampleVisibleEdges(graph, 0f, 2.5f / 3f, Settings.Default);
            var vertices = mesh.vertices;
            // Vertex 10 is the first vertex of node 1's ring, so its distance to the node is that
            // ring's radius.
            Assert.Equal(Vector3.Distance(vertices[10], graph.Nodes[1].Position), samples[0].EndCurrentThickness, 5);
            // Vertex 20 starts the tip ring, which sits at the cut end (0, 1.5, 0).
            Assert.Equal(Vector3.Distance(vertices[20], samples[1].End), samples[1].EndCurrentThickness, 5);
            Assert.Equal(new Vector3(0, 1.5f, 0), samples[1].End);
        }

        [Fact]
        public void Connection_builders_copy_the_samples_into_buffer_structs_of_the_declared_stride()
        {
            var graph = Fork();
            var samples = ProceduralBranchVfxEdgeSampler.SampleVisibleEdges(graph, 0f, 0.75f, Settings.Default);
            var connections = ProceduralBranchVfxConnectionBuilder.BuildConnections(graph, 0f, 0.75f, Settings.Default);
            // The builder must copy each sample field unchanged and keep the samples in the same
            // order.
            Assert.Equal(samples.Select(s => (s.Start, s.End, s.StartCurrentThickness, s.EndMaxThickness, s.IsLeafNow, s.Color)),
                         connections.Select(c => (c.Start, c.End, c.StartCurrentThickness, c.EndMaxThickness, c.IsLeafNow, c.Color)));
            Assert.Equal(Marshal.SizeOf<VFXNodeConnection>(), VFXNodeConnection.GetSize());

            var builder = new NodeGraphToGraphicsBuffer();
            var buffer = builder.LoadVFXNodes(new ProceduralBranchGraph(), 0f, 1f);
            // An empty graph still gets a one-element buffer, because a GraphicsBuffer cannot have
            // zero count. LastConnectionCount reports the real 0.
            Assert.Equal((1, 0), (buffer.count, builder.LastConnectionCount));
            Assert.Empty(ProceduralBranchVfxConnectionBuilder.BuildConnectionData(null, 0f, 1f, Settings.Default));
        }

        [Fact]
        public void Data_asset_builder_reads_a_baked_clone_and_SetData_keeps_counts_non_negative()
        {
            var graph = new ProceduralBranchGraph();
            graph.Nodes.Add(new ProceduralBranchNode { Position = Vector3.zero });
            graph.Nodes.Add(new ProceduralBranchNode { Position = Vector3.up, ParentIndex = 0 });
            // The graph given here is not baked, and its Edges and ChildIndices stay empty
            // afterwards. The builder works on a baked clone and leaves the input as it was.
            var records = ProceduralBranchVFXDataAssetBuilder.BuildConnections(graph);
            Assert.Empty(graph.Edges);
            Assert.Empty(graph.Nodes[0].ChildIndices);
            var record = Assert.Single(records);
            // The root's subtree mass of 2 counts both nodes; the leaf's mass is 1.
            Assert.Equal((0, 1, 2f, 1f), (record.StartGenerationStep, record.EndGenerationStep, record.StartSubtreeMass, record.EndSubtreeMass));
            Assert.Empty(ProceduralBranchVFXDataAssetBuilder.BuildConnections((ProceduralStructureAsset)null));

            var data = ScriptableObject.CreateInstance<ProceduralBranchVFXDataAsset>();
            // Null arrays give zero connections, and negative node and step counts are clamped to
            // 0.
            data.SetData(null, null, -3, -1);
            Assert.Equal((0, 0, 0), (data.ConnectionCount, data.SourceNodeCount, data.SourceMaxGenerationStep));
        }
    }
}

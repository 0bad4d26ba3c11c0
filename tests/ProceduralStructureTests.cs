using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Code.ProceduralStructures;
using Assets.Code.VFX;
using Example;
using ProceduralStructures.Core;
using UnityEngine;
using UnityEngine.VFX;
using Xunit;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>The tree jobs (bootstrap, graph providers, branch mesh, attractor sources, exporter) and the static rules they rest on.</summary>
    public class ProceduralStructureTests
    {
        private static int Vertices(string gameObject) => Get<MeshFilter>(gameObject).sharedMesh.vertexCount;

        private static ProceduralBranchGraph TryGraph(IProceduralBranchGraphProvider provider)
        {
            Assert.True(provider.TryGetBranchGraph(out var graph));
            return graph;
        }

        /// <summary>A graph from (position, parent index) pairs, baked.</summary>
        internal static ProceduralBranchGraph Graph(params (float x, float y, float z, int parent)[] nodes)
        {
            // Positions and parent links are all a node needs; baking fills in steps, edges, mass
            // and radii.
            var graph = new ProceduralBranchGraph();
            foreach (var n in nodes)
                graph.Nodes.Add(new ProceduralBranchNode { Position = new Vector3(n.x, n.y, n.z), ParentIndex = n.parent });
            ProceduralStructureBaker.BakeBranchGraph(graph);
            return graph;
        }

        // ---- jobs ----

        [Fact]
        public void Bootstrap_builds_both_trees_the_Lorenz_path_markers_and_a_VFX_per_tree_and_a_rebuild_replaces_them()
        {
            var output = Host.Run("+Example", "ProceduralStructureExampleBootstrap", "_spaceColonizationSimulationSteps=40",
                                  "_attractorPointCount=500", "_branchVfxAsset=new", "@1");
            Assert.Contains("LSystemGraph graph: nodes=", output);
            Assert.Contains("_visualisationConfiguration=LSystemVisualisationConfiguration { Angle=25, Length=0.35 }", output);
            Assert.True(Vertices("SpaceColonizationGraph") > 0 && Vertices("LSystemGraph") > 0);
            Assert.True(Get<LineRenderer>("StrangeAttractorPath").positionCount > 0);
            // Each run places exactly four markers, and the rebuild below must not leave extra
            // ones behind.
            Assert.Equal(4, Object.FindObjectsOfType<Transform>().Count(t => t.name == "DebugMarker"));
            foreach (var vfx in new[] { "SpaceColonizationGraph_VFX", "LSystemGraph_VFX" })
                Assert.Contains("NodeConnections=GraphicsBuffer Structured", Get<VisualEffect>(vfx).ToString());

            // This count is taken at the default radial segments, for comparison after the rebuild
            // to 6.
            int tenSided = Vertices("LSystemGraph");
            // A changed field queues a rebuild (OnValidate); the next Update builds a new preview and the old one goes.
            Host.Run("+Example", "ProceduralStructureExampleBootstrap", "_spaceColonizationSimulationSteps=20",
                     "_attractorPointCount=100", "@1", "_previewRadialSegments=6", "@2");
            // Only one LSystemGraph mesh may exist, so the old preview was removed.
            Assert.Single(Object.FindObjectsOfType<MeshFilter>(), f => f.name == "LSystemGraph");
            Assert.Equal(4, Object.FindObjectsOfType<Transform>().Count(t => t.name == "DebugMarker"));
            Assert.True(Vertices("LSystemGraph") < tenSided);
            // The second run sets no _branchVfxAsset, so no effect is made and the old one is
            // gone.
            Assert.Null(GameObject.Find("LSystemGraph_VFX"));
        }

        [Theory]
        [InlineData("ProceduralLSystemGraphProviderComponent", "_centerGraph=true")]
        [InlineData("ProceduralExampleSpaceColonizationGraphProviderComponent", "_simulationSteps=40")]
        public void Graph_provider_feeds_the_branch_mesh_and_centres_its_graph_on_the_ground(string provider, string setting)
        {
            Host.Run("+Tree", provider, setting, "ProceduralBranchMeshGeneratorComponent", ":GenerateMesh");
            Assert.True(Vertices("Tree") > 0);
            var graph = TryGraph(Get<IProceduralBranchGraphProvider>("Tree"));
            // Centring puts the lowest node on y = 0.
            Assert.Equal(0f, graph.Nodes.Min(n => n.Position.y), 4);
            // A single tree has exactly one edge fewer than it has nodes.
            Assert.Equal(graph.Nodes.Count - 1, graph.Edges.Count);
        }

        [Fact]
        public void Space_colonization_from_a_root_source_grows_inside_a_StayInside_volume()
        {
            // The unit-diameter sphere scaled by 3 gives a radius of 1.5 around (0, 2, 0), which
            // is the bound checked below.
            Host.Run("+Root", "ProceduralSpaceColonizationRootSourceComponent",
                     "+Ball=Sphere", "position=0,2,0", "localScale=3,3,3",
                     "ProceduralSpaceColonizationMeshAttractorSourceComponent", ":ConfigureVolume=#Ball;4;StayInside",
                     "+Tree", "ProceduralSpaceColonizationGraphProviderComponent");
            var provider = Get<ProceduralSpaceColonizationGraphProviderComponent>("Tree");
            var ball = Get<ProceduralSpaceColonizationMeshAttractorSourceComponent>("Ball");
            provider.Configure(new ProceduralSpaceColonizationSettings { SimulationSteps = 60 }, null,
                               new MonoBehaviour[] { Get<ProceduralSpaceColonizationRootSourceComponent>("Root") },
                               new MonoBehaviour[] { ball }, false);
            provider.RebuildGraph();
            var graph = TryGraph(provider);
            Assert.NotEqual("MissingAttractors", provider.LastBuildStopReason);
            Assert.True(graph.Nodes.Count > 10);
            // The two seed nodes (root and its initial segment) lie below the ball; every grown node lies in it.
            Assert.All(graph.Nodes.Skip(2), n => Assert.True(Vector3.Distance(n.Position, new Vector3(0, 2, 0)) <= 1.5001f));

            // Turning off the only attractor source leaves nothing to grow toward, so the build
            // stops with MissingAttractors and no graph is given.
            ball.GetType().GetField("_include", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ball, false);
            provider.RebuildGraph();
            Assert.Equal("MissingAttractors", provider.LastBuildStopReason);
            Assert.False(provider.TryGetBranchGraph(out _));
        }

        [Fact]
        public void A_StayInside_source_refuses_a_segment_leaving_it_whether_a_PreferInside_source_accepting_it_comes_before_or_after()
        {
            // Both source orders must reject the segment, so a StayInside refusal cannot depend on
            // list order.
            foreach (var order in new[] { "#A;#B", "#B;#A" })
            {
                // The segment from y 0.5 to 1.5 leaves A (radius 1 at the origin) but lies inside
                // B (radius 2 at y 2).
                var output = Host.Run("+A=Sphere", "localScale=2,2,2", "ProceduralSpaceColonizationMeshAttractorSourceComponent", ":ConfigureVolume=#A;1;StayInside",
                                      "+B=Sphere", "position=0,2,0", "localScale=4,4,4", "ProceduralSpaceColonizationMeshAttractorSourceComponent", ":ConfigureVolume=#B;1;PreferInside",
                                      "+Tree", "ProceduralSpaceColonizationGraphProviderComponent", "_attractorSources=" + order, ":RebuildGraph",
                                      ":TryValidateSegment=0,0.5,0;0,1.5,0");
                Assert.Contains("TryValidateSegment returned false", output);
            }
        }

        [Fact]
        public void Mesh_surface_source_places_attractors_on_the_mesh_and_snaps_segment_ends_onto_it()
        {
            Host.Run("+Ball=Sphere", "localScale=2,2,2", "ProceduralSpaceColonizationMeshAttractorSourceComponent",
                     ":ConfigureSurface=#Ball;5;StayInside", "+Root", "position=0,-1,0", "ProceduralSpaceColonizationRootSourceComponent",
                     "_initialSegmentLength=0", "+Tree", "ProceduralSpaceColonizationGraphProviderComponent");
            var source = Get<ProceduralSpaceColonizationMeshAttractorSourceComponent>("Ball");
            var attractors = new List<ProceduralSpaceColonizationAttractorPoint>();
            source.CollectAttractors(attractors);
            // Area of the unit sphere mesh at scale 2 (about 4 pi) at 5 per square unit.
            Assert.InRange(attractors.Count, 55, 63);
            // The points lie on flat triangles inside the radius-1 sphere, so they sit just under
            // 1 but not far below it.
            Assert.All(attractors, a => Assert.InRange(a.Position.magnitude, 0.95f, 1.0001f));

            // An end pulled off the surface is snapped back onto the mesh.
            Assert.True(source.TryAdjustSegmentEnd(new Vector3(0, -1, 0), new Vector3(0.1f, -1.2f, 0), out var end));
            Assert.InRange(end.magnitude, 0.95f, 1.0001f);
            // A segment from the centre never reaches the surface, so a surface source refuses it.
            Assert.False(source.TryValidateSegment(Vector3.zero, new Vector3(0, 0.2f, 0)));

            var provider = Get<ProceduralSpaceColonizationGraphProviderComponent>("Tree");
            provider.Configure(new ProceduralSpaceColonizationSettings { SimulationSteps = 12, NodeStep = 0.1f, AttractorKillDistance = 0.15f }, null,
                               new MonoBehaviour[] { Get<ProceduralSpaceColonizationRootSourceComponent>("Root") },
                               new MonoBehaviour[] { source }, false);
            var graph = TryGraph(provider);
            Assert.True(graph.Nodes.Count > 5);
            // The root starts on the ball's bottom with a zero initial segment, so every node
            // stays near the surface.
            Assert.All(graph.Nodes, n => Assert.InRange(n.Position.magnitude, 0.85f, 1.0001f));
        }

        [Fact]
        public void Branch_mesh_shows_whole_partial_and_animated_growth()
        {
            Host.Run("+Whole", "ProceduralLSystemGraphProviderComponent", "ProceduralBranchMeshGeneratorComponent", ":GenerateMesh",
                     "+Half", "ProceduralLSystemGraphProviderComponent", "ProceduralBranchMeshGeneratorComponent",
                     "_useNormalizedGrowth=true", "_normalizedGrowth=0.5", ":GenerateMesh",
                     "+Grow", "ProceduralLSystemGraphProviderComponent", "ProceduralBranchMeshGeneratorComponent",
                     ":Configure=3e38;false;1;0.001;0.2;2.5;1.75;10;true;300", "@6");
            int whole = Vertices("Whole"), half = Vertices("Half"), growing = Vertices("Grow");
            Assert.True(half > 0 && half < whole);
            Assert.True(growing > 0 && growing < whole);

            Host.Run("+Grow", "ProceduralLSystemGraphProviderComponent", "ProceduralBranchMeshGeneratorComponent",
                     ":Configure=3e38;false;1;0.001;0.2;2.5;1.75;10;true;600", "@16");
            // After more frames with a longer setting, the growing mesh reaches the whole tree.
            Assert.Equal(whole, Vertices("Grow"));
        }

        [Fact]
        public void Branch_mesh_finds_a_provider_added_later_and_refreshes_after_OnValidate()
        {
            // The generator runs once with no provider, then runs again after a provider is added,
            // and must find it.
            Host.Run("+Tree", "ProceduralBranchMeshGeneratorComponent", ":GenerateMesh",
                     "ProceduralLSystemGraphProviderComponent", ".ProceduralBranchMeshGeneratorComponent", ":GenerateMesh");
            int whole = Vertices("Tree");
            Assert.True(whole > 0);

            // The field changes are followed by a frame and no explicit GenerateMesh call, so the
            // refresh comes from OnValidate.
            Host.Run("+Tree", "ProceduralLSystemGraphProviderComponent", "ProceduralBranchMeshGeneratorComponent", ":GenerateMesh",
                     "_useNormalizedGrowth=true", "_normalizedGrowth=0.3", "@1");
            Assert.True(Vertices("Tree") < whole);
        }

        [Fact]
        public void Exporter_copies_the_graph_into_the_assigned_or_a_new_asset_and_fills_the_VFX_data_asset()
        {
            string path = Path.Combine(Path.GetTempPath(), "trees-export", "Tree.asset");
            // The file is removed first, so the existence checks reflect this run only.
            if (File.Exists(path)) File.Delete(path);

            Host.Run("+Tree", "ProceduralLSystemGraphProviderComponent", "ProceduralStructureAssetExporterComponent",
                     "_targetAsset=new", "_vfxDataAsset=new", ":SaveToAssignedOrCreateAsset");
            var exporter = Get<ProceduralStructureAssetExporterComponent>("Tree");
            var source = TryGraph(Get<ProceduralLSystemGraphProviderComponent>("Tree"));
            var asset = exporter.TargetAsset;
            Assert.Equal(source.Nodes.Count, asset.BranchGraph.Nodes.Count);
            // The asset holds copies of the nodes, not the provider's own objects.
            Assert.NotSame(source.Nodes[0], asset.BranchGraph.Nodes[0]);
            // Exporting into a new in-memory asset writes no file.
            Assert.False(File.Exists(path));

            var data = Field<ProceduralBranchVFXDataAsset>(exporter, "_vfxDataAsset");
            Assert.Equal(source.Edges.Count, data.ConnectionCount);
            Assert.Same(asset, data.SourceAsset);
            Assert.Equal(source.Nodes.Count, data.SourceNodeCount);
            Assert.Equal(source.MaxGenerationStep, data.SourceMaxGenerationStep);

            Host.Run("+Tree", "ProceduralLSystemGraphProviderComponent", "ProceduralStructureAssetExporterComponent",
                     "_newAssetPath=" + path, ":SaveToAssignedOrCreateAsset");
            exporter = Get<ProceduralStructureAssetExporterComponent>("Tree");
            Assert.Equal("Tree", exporter.TargetAsset.name);
            Assert.True(exporter.TargetAsset.BranchGraph.Nodes.Count > 0);
            // The file at _newAssetPath holds the serialized graph, including parent links.
            Assert.Contains("\"ParentIndex\"", File.ReadAllText(path));

            var output = Host.Run("+Lone", "ProceduralStructureAssetExporterComponent", ":SaveToNewAsset");
            // With no provider on the object, nothing is saved and TargetAsset stays null.
            Assert.Contains("no branch graph to save", output);
            Assert.Null(Get<ProceduralStructureAssetExporterComponent>("Lone").TargetAsset);
        }

        [Fact]
        public void Asset_graph_provider_gives_a_centred_clone_and_leaves_the_asset_as_stored()
        {
            // The source is not centred, so the stored asset keeps its root at the origin.
            Host.Run("+Tree", "ProceduralLSystemGraphProviderComponent", "_centerGraph=false", "ProceduralStructureAssetExporterComponent",
                     "_targetAsset=new", ":SaveToAssignedOrCreateAsset",
                     "+FromAsset", "ProceduralStructureAssetGraphProviderComponent", "ProceduralBranchMeshGeneratorComponent");
            var asset = Get<ProceduralStructureAssetExporterComponent>("Tree").TargetAsset;
            var provider = Get<ProceduralStructureAssetGraphProviderComponent>("FromAsset");
            provider.Configure(asset, centerGraph: true);
            Get<ProceduralBranchMeshGeneratorComponent>("FromAsset").GenerateMesh();
            Assert.True(Vertices("FromAsset") > 0);

            var graph = TryGraph(provider);
            // Centring makes the z extent symmetric: min plus max is 0.
            Assert.Equal(0f, graph.Nodes.Min(n => n.Position.z) + graph.Nodes.Max(n => n.Position.z), 3);
            Assert.NotEqual(Vector3.zero, graph.Nodes[0].Position);
            // The provider centres a clone; the asset's root is still at the origin.
            Assert.Equal(Vector3.zero, asset.BranchGraph.Nodes[0].Position);
        }

        // ---- static rules ----

        [Fact]
        public void Baker_strands_link_each_child_strand_to_the_strand_ending_at_its_fork()
        {
            // root 0 -> 1 -> 2 (fork) -> 3 ; 2 -> 4 -> 5 (fork) -> 6, 7
            var graph = Graph((0, 0, 0, -1), (0, 1, 0, 0), (0, 2, 0, 1), (1, 3, 0, 2), (-1, 3, 0, 2), (-1, 4, 0, 4), (-2, 5, 0, 5), (0, 5, 0, 5));
            // The strands are 0-1-2, 2-3, 2-4-5, 5-6 and 5-7. Each child strand's parent is the
            // strand ending at its fork.
            var strands = ProceduralStructureBaker.BakeBranchStrands(graph).Strands;
            Assert.Equal(new[] { -1, 0, 0, 2, 2 }, strands.Select(s => s.ParentStrandIndex));
            Assert.Equal(new[] { 1, 2 }, strands[0].ChildStrandIndices);
            Assert.Equal(new[] { 3, 4 }, strands[2].ChildStrandIndices);
            Assert.Equal(new[] { 2, 4, 5 }, strands[2].Samples.Select(s => s.NodeIndex));
            Assert.Equal(2f, strands[0].Length, 4);
            // Node 5 lies 2 + sqrt 2 + 1 = 3 + sqrt 2 from the root along 0, 1, 2, 4, 5.
            Assert.Equal(3f + Mathf.Sqrt(2), strands[2].Samples[^1].DistanceFromRoot, 4);
        }

        [Fact]
        public void Baker_derives_steps_mass_demand_radius_and_edges_from_parent_links()
        {
            // A root, a fork over two leaves, and an isolated root.
            var graph = Graph((0, 0, 0, -1), (0, 1, 0, 0), (1, 2, 0, 1), (-1, 2, 0, 1), (5, 5, 5, -1));
            // The radius range is 0.01 to 0.05.
            ProceduralStructureBaker.BakeBranchGraph(graph, 0.01f, 0.05f, 1f, 2f);
            Assert.Equal(new[] { 0, 1, 2, 2, 0 }, graph.Nodes.Select(n => n.GenerationStep));
            // Subtree mass counts nodes: the root holds 4, node 1 holds 3, and each leaf and the
            // isolated root hold 1.
            Assert.Equal(new[] { 4f, 3f, 1f, 1f, 1f }, graph.Nodes.Select(n => n.SubtreeMass));
            // Each leaf carries a demand of 1; node 1 sums its two leaves to 2, and the root
            // passes that 2 on.
            Assert.Equal(new[] { 2f, 2f, 1f, 1f, 1f }, graph.Nodes.Select(n => n.SupportedDemand));
            Assert.Equal(new[] { 2, 1, 0, 0, 0 }, graph.Nodes.Select(n => n.DepthToLeaf));
            // Demand 2 is the largest, so the trunk gets the max radius and the tips the min.
            Assert.Equal(0.05f, graph.Nodes[0].StructuralRadius, 5);
            Assert.Equal(0.01f, graph.Nodes[2].Radius, 5);
            // The four linked nodes give three edges; the isolated root gives none.
            Assert.Equal(3, graph.Edges.Count);
            // Edge 1 runs from node 1 to node 2 and takes the step of its end node.
            Assert.Equal((1, 2, 2), (graph.Edges[1].StartNodeIndex, graph.Edges[1].EndNodeIndex, graph.Edges[1].GenerationStep));
            Assert.Equal(Mathf.Sqrt(2), graph.Edges[1].Length, 4);

            var mesh = ProceduralStructureBaker.BakeBranchMeshData(graph).Nodes;
            Assert.Equal(new[] { ProceduralBranchNodeTopologyKind.Root, ProceduralBranchNodeTopologyKind.Fork, ProceduralBranchNodeTopologyKind.Leaf,
                                 ProceduralBranchNodeTopologyKind.Leaf, ProceduralBranchNodeTopologyKind.Isolated }, mesh.Select(m => m.TopologyKind));
            // A fork's neighbours are its parent and both children.
            Assert.Equal(new[] { 0, 2, 3 }, mesh[1].ConnectionNeighborIndices.OrderBy(i => i));
        }

        [Fact]
        public void Adapters_turn_colonization_nodes_into_a_baked_graph_and_points_into_an_oriented_path()
        {
            var nodes = new List<Assets.TheDemo.Scripts.SpaceColonization.SCNode>
            {
                new(Vector3.zero, -1, -1), new(Vector3.up, 0, 0), new(new Vector3(0, 2, 0), 1, 1)
            };
            var graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(nodes);
            Assert.Equal(new[] { 0, 1, 2 }, graph.Nodes.Select(n => n.GenerationStep));
            Assert.Equal(2, graph.Edges.Count);
            Assert.Equal(new[] { 1 }, graph.Nodes[0].ChildIndices);
            // A null node list gives an empty graph rather than null.
            Assert.Empty(ProceduralStructureAdapters.FromSpaceColonizationNodes(null).Nodes);

            var square = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) };
            var open = ProceduralStructureAdapters.FromOrderedPoints(square, false, 0.1f);
            var closed = ProceduralStructureAdapters.FromOrderedPoints(square, true);
            // An open path's first tangent points at the next point.
            Assert.Equal(Vector3.right, open.Points[0].Tangent);
            // A closed path wraps around: the first tangent is next minus previous, (1,0,0) -
            // (0,0,1) = (1,0,-1), normalized.
            Assert.Equal(new Vector3(1, 0, -1).normalized, closed.Points[0].Tangent);
            Assert.Equal(0.1f, open.Points[3].Radius);
            // On an ordered path, the generation step is the point's index.
            Assert.Equal(3, open.Points[3].GenerationStep);
            Assert.True(closed.Closed);
        }

        [Fact]
        public void Graph_and_clone_utilities_centre_in_place_and_deep_copy()
        {
            var graph = Graph((2, 1, 0, -1), (4, 5, 2, 0));
            // Bounds are x 2..4 and z 0..2, with the lowest y at 1. The centre (3, 1) moves to the
            // origin and the bottom to y 0.
            ProceduralStructureGraphUtility.CenterBranchGraph(graph);
            Assert.Equal(new Vector3(-1, 0, -1), graph.Nodes[0].Position);
            Assert.Equal(new Vector3(1, 4, 1), graph.Nodes[1].Position);

            var clone = ProceduralStructureCloneUtility.CloneBranchGraph(graph);
            clone.Nodes[0].ChildIndices.Add(9);
            clone.WidthSettings.TipDemand = 7;
            Assert.Equal(new[] { 1 }, graph.Nodes[0].ChildIndices);
            // The clone shares neither child lists nor width settings with the original, which
            // keeps its default TipDemand of 1.
            Assert.Equal(1f, graph.WidthSettings.TipDemand);
            Assert.Null(ProceduralStructureCloneUtility.CloneBranchGraph(null));

            var asset = ScriptableObject.CreateInstance<ProceduralStructureAsset>();
            asset.BranchStrands = ProceduralStructureBaker.BakeBranchStrands(graph);
            // Copying a null graph clears both the graph and the strands already in the asset.
            ProceduralStructureCloneUtility.CopyBranchGraph(null, asset);
            Assert.Empty(asset.BranchGraph.Nodes);
            Assert.Empty(asset.BranchStrands.Strands);

            var strands = ProceduralStructureBaker.BakeBranchStrands(graph);
            var strandClone = ProceduralStructureCloneUtility.CloneBranchStrands(strands);
            strandClone.Strands[0].Samples[0].Radius = 99;
            Assert.NotEqual(99f, strands.Strands[0].Samples[0].Radius);
        }

        [Fact]
        public void Preparation_rounds_sample_counts_and_seeds_a_child_along_each_root_direction()
        {
            // 2.5 samples round to 3 and 0.5 rounds to 1, so a small positive area still gets a
            // sample. A negative volume gives 0.
            Assert.Equal(3, ProceduralSpaceColonizationPreparation.CalculateSurfaceSampleCount(2.5f, 1f));
            Assert.Equal(1, ProceduralSpaceColonizationPreparation.CalculateVolumeSampleCount(0.25f, 2f));
            Assert.Equal(0, ProceduralSpaceColonizationPreparation.CalculateVolumeSampleCount(-1f, 2f));

            var seeds = ProceduralSpaceColonizationPreparation.BuildSeedNodes(new[]
            {
                new ProceduralSpaceColonizationRootData { Position = new Float3(0, 0, 0), InitialDirection = new Float3(0, 2, 0), InitialSegmentLength = 3 },
                new ProceduralSpaceColonizationRootData { Position = new Float3(5, 0, 0), InitialDirection = new Float3(0, 0, 0), InitialSegmentLength = 3 }
            });
            // A root with a zero direction gets no seed child. The other root's child sits at
            // depth 1 under it.
            Assert.Equal(new[] { (-1, 0), (0, 1), (-1, 0) }, seeds.Select(s => (s.ParentIndex, s.Depth)));
            // The direction (0,2,0) is normalized before scaling by the length 3, so the child
            // lands at y 3, not 6.
            Assert.Equal(3f, seeds[1].Position.Y);
            Assert.Empty(ProceduralSpaceColonizationPreparation.BuildSeedNodes(null));
        }

        [Theory]
        [InlineData("....", ProceduralSpaceColonizationSegmentContainmentPattern.NoneInside, true, true)]
        [InlineData("IIII", ProceduralSpaceColonizationSegmentContainmentPattern.InsideOnly, true, true)]
        [InlineData("..II", ProceduralSpaceColonizationSegmentContainmentPattern.EnterThenInside, true, true)]
        [InlineData(".II.", ProceduralSpaceColonizationSegmentContainmentPattern.EnterThenExit, false, true)]
        [InlineData("I..I", ProceduralSpaceColonizationSegmentContainmentPattern.DiscontinuousInside, false, false)]
        public void Constraint_evaluation_classifies_inside_runs(string samples, ProceduralSpaceColonizationSegmentContainmentPattern pattern, bool stayInside, bool enterAndExit)
        {
            // Each character is one sample along the segment: 'I' is inside and '.' is outside.
            var array = samples.Select(c => new ProceduralSpaceColonizationSegmentSample
            {
                Containment = c == 'I' ? ProceduralSpaceColonizationPointContainment.Inside : ProceduralSpaceColonizationPointContainment.Outside
            }).ToArray();
            Assert.Equal(pattern, ProceduralSpaceColonizationConstraintEvaluation.Classify(array));
            Assert.Equal(stayInside, ProceduralSpaceColonizationConstraintEvaluation.ValidateStayInside(array));
            Assert.Equal(enterAndExit, ProceduralSpaceColonizationConstraintEvaluation.ValidateEnterAndExitAllowed(array));
            Assert.Equal(enterAndExit, ProceduralSpaceColonizationConstraintEvaluation.ValidatePreferInside(array));
        }
    }
}

/*
 * Grows branch graphs with each space-colonization builder under SpaceColonizationBehaviour and
 * meshes them with SCMeshGeneratorComponent and SCMeshGenerator. It then checks SCTreeBuilder's
 * step rules, stop reasons and segment constraints directly, and ends with the L-system generator
 * and turtle parser. Host.Run builds the scenes, while Call, Field and reflection reach private
 * members such as Initialize, Simulate1000 and a mould mesh normally assigned in the inspector.
 * The step tests use small hand-placed attractors and nodes whose results can be traced by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Code.ProceduralStructures;
using Assets.TheDemo.Scripts.LSystems;
using Assets.TheDemo.Scripts.SpaceColonization;
using Example;
using UnityEngine;
using Xunit;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>The space-colonization and L-system jobs, run from the host, and the growth and turtle rules they rest on.</summary>
    public class SpaceColonizationLSystemTests
    {
        /// <summary>
        /// Instance members of either visibility, so the components' private methods and fields can
        /// be reached.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// GetMethod returns null for an unknown name, which fails here as a
        /// NullReferenceException, and a name with several overloads throws
        /// AmbiguousMatchException.
        /// </summary>
        private static object Call(object target, string method, params object[] args)
            => target.GetType().GetMethod(method, Any).Invoke(target, args);

        private static Mesh MeshOf(string name) => Get<MeshFilter>(name).sharedMesh;

        /// <summary>
        /// A tree builder rooted at the origin with a bounds range of 5, which several tests extend
        /// with further items.
        /// </summary>
        private static readonly string[] Tree =
            { "+Tree", "SpaceColonizationBehaviour", "_system=new:SCTreeBuilder", "_system._treeRootPosition=0,0,0", "_system._treeBoundsRange=5" };

        // ---- the jobs, from the host ----

        public static IEnumerable<object[]> Builders() => new[]
        {
            new object[] { 1, Tree },
            new object[] { 3, new[] { "+Tree", "SpaceColonizationBehaviour", "_system=new:SCGroundVinesBuilder", "_system._numberOfRootNodes=3", "_system._numAttractors=30" } },
            new object[] { 4, new[] { "+Tree", "SpaceColonizationBehaviour", "_system=new:SCGroundVinesBuilderSpherical", "_system._numberOfRootNodes=4", "_system._radius=6", "_system._numAttractors=40" } },
            new object[] { 4, new[] { "+Mold=Sphere", "+Tree", "SpaceColonizationBehaviour", "_system=new:SCMeshMoldBuilder",
                "_system._meshSizeMultiplier=4", "_system._numAttractors=40", "_system._attractorInfluenceDistance=2" } },
            new object[] { 2, new[] { "+Mold=Sphere", "+Mold/Arm=Cube", "localPosition=0,1,0", "+S1", "position=0,-0.5,0", "+S2", "position=0,1.5,0",
                "+Tree", "SpaceColonizationBehaviour", "_system=new:SCHierarchyMeshMoldBuilder", "_system._hierarchyRoot=#Mold", "_system._startNodes=#S1;#S2", "_system._numAttractors=20",
                "_system._attractorInfluenceDistance=1", "_system._attractorKillDistance=0.2" } },
            // no start nodes: _numInitialNodes roots on the mould's surface
            new object[] { 4, new[] { "+Mold=Sphere", "+Tree", "SpaceColonizationBehaviour", "_system=new:SCHierarchyMeshMoldBuilder", "_system._hierarchyRoot=#Mold",
                "_system._numAttractors=40", "_system._attractorInfluenceDistance=1", "_system._attractorKillDistance=0.2" } },
        };

        /// <summary>
        /// Each Builders row gives the expected root count and then the items; the two-root row
        /// takes its roots from the start nodes S1 and S2.
        /// </summary>
        [Theory]
        [MemberData(nameof(Builders))]
        public void SpaceColonizationBehaviour_grows_each_builder_into_a_branch_graph(int roots, string[] items)
        {
            Host.Run(items);
            var behaviour = Get<SpaceColonizationBehaviour>("Tree");
            var system = Field<object>(behaviour, "_system");
            if (system is SCMeshMoldBuilder) // the host gives no mesh asset: the inspector's drag and drop of the sphere's mesh
                system.GetType().GetField("_mesh", Any).SetValue(system, Get<MeshFilter>("Mold").sharedMesh);
            // Called only after _mesh is set, so the roots are placed on the mould; the count
            // check follows before any growth.
            Call(behaviour, "Initialize");
            Assert.Equal(roots, behaviour.Nodes.Count);
            Call(behaviour, "Simulate1000");

            var nodes = behaviour.Nodes;
            Assert.True(nodes.Count > roots * 5, $"{system.GetType().Name} grew {nodes.Count} nodes");
            // Nodes from index roots onward are grown ones: each sits one step of 0.1 from its
            // parent, one level deeper, and is listed in the parent's ChildIndices.
            for (int i = roots; i < nodes.Count; i++)
            {
                var parent = nodes[nodes[i].ParentIndex];
                Assert.Equal(0.1f, Vector3.Distance(parent.Position, nodes[i].Position), 3);
                Assert.Equal(parent.Depth + 1, nodes[i].Depth);
                Assert.Contains(i, parent.ChildIndices);
            }
            Assert.True(behaviour.TryGetBranchGraph(out var graph));
            Assert.Equal(nodes.Count, graph.Nodes.Count);
        }

        [Fact]
        public void SCMeshMoldBuilder_puts_the_roots_in_the_bottom_slice_of_the_scaled_mould()
        {
            Host.Run("+Tree", "SpaceColonizationBehaviour", "_system=new:SCMeshMoldBuilder", "_system._meshSizeMultiplier=2", "_system._bottomHeightTreshold=0.1");
            var behaviour = Get<SpaceColonizationBehaviour>("Tree");
            // Worked: the mould spans y 0 to 2, ×2 gives 0 to 4, and the threshold 0.1 of that
            // height is 0.4, where every root lands.
            var mould = new Mesh(); // spans y 0..2: the inspector's drag and drop of a mould asset
            mould.SetVertices(new List<Vector3> { Vector3.zero, new Vector3(1, 2, 0), Vector3.forward });
            mould.SetTriangles(new List<int> { 0, 1, 2 }, 0);
            var system = Field<object>(behaviour, "_system");
            system.GetType().GetField("_mesh", Any).SetValue(system, mould);
            Call(behaviour, "Initialize");
            Assert.All(behaviour.Nodes, n => Assert.Equal(0.4f, n.Position.y, 5));
        }

        [Fact]
        public void Ground_vines_start_on_the_bottom_of_the_box_or_on_the_sphere()
        {
            Host.Run("+Tree", "SpaceColonizationBehaviour", "_system=new:SCGroundVinesBuilder", "_system._numberOfRootNodes=3", ":Initialize");
            Assert.All(Get<SpaceColonizationBehaviour>("Tree").Nodes, n => Assert.Equal(-7.5f, n.Position.y));

            Host.Run("+Tree", "SpaceColonizationBehaviour", "_system=new:SCGroundVinesBuilderSpherical", "_system._numberOfRootNodes=3", "_system._radius=6", ":Initialize");
            Assert.All(Get<SpaceColonizationBehaviour>("Tree").Nodes, n => Assert.Equal(6f, n.Position.magnitude, 4));
        }

        [Fact]
        public void SCMeshGeneratorComponent_GenerateMesh_joins_each_node_ring_to_its_parent_ring()
        {
            Host.Run(Tree.Concat(new[] { ":Initialize", ":Simulate1000", "SCMeshGeneratorComponent", "_colonizer=#Tree", "_numVerticesPerNode=6", ":GenerateMesh" }).ToArray());
            int count = Get<SpaceColonizationBehaviour>("Tree").Nodes.Count;
            var mesh = MeshOf("Tree");
            Assert.Equal(count * 6, mesh.vertexCount);
            // Worked: one ring of 6 per node, and each of the count − 1 non-root nodes joins its
            // ring to its parent's with 6 quads of 2 triangles of 3 indices.
            Assert.Equal((count - 1) * 6 * 2 * 3, mesh.triangles.Length);
        }

        [Fact]
        public void SCMeshGeneratorComponent_Simulate_plays_the_growth_back_by_depth_and_stops_past_the_limit()
        {
            // Frames of 0.25 s at 4 depths per second reveal one depth level per frame, capped at
            // depth 9; each revealed node adds 12 vertices at these settings.
            string[] Playback(string frames) => new[] { "--dt", "0.25" }.Concat(Tree).Concat(new[] { ":Initialize", ":Simulate1000",
                "SCMeshGeneratorComponent", "_colonizer=#Tree", "_simulationDepthPerSecond=4", "_maxSimulationDepth=9", ":Simulate", frames }).ToArray();
            Host.Run(Playback("@5"));
            var nodes = Get<SpaceColonizationBehaviour>("Tree").Nodes;
            // The tree is deeper than 9, so in the second run the limit, not the tree, ends
            // playback, and the component switches _simulationEnabled off.
            Assert.True(nodes.Max(n => n.Depth) > 9);
            Assert.Equal(nodes.Count(n => n.Depth <= 5) * 12, MeshOf("Tree").vertexCount);

            Host.Run(Playback("@20"));
            nodes = Get<SpaceColonizationBehaviour>("Tree").Nodes;
            Assert.Equal(nodes.Count(n => n.Depth <= 9) * 12, MeshOf("Tree").vertexCount);
            Assert.False(Field<bool>(Get<SCMeshGeneratorComponent>("Tree"), "_simulationEnabled"));
        }

        [Fact]
        public void SCMeshGeneratorComponent_loads_nodes_from_the_graph_asset_without_a_colonizer()
        {
            // Worked: 12 vertices are 3 nodes of 4, and 2 × 4 × 6 indices are 2 parent links of 4
            // quads, so the graph asset holds three connected nodes meshed without a colonizer.
            Host.Run(With(new[] { "+Grown", "SCMeshGeneratorComponent", "_loadGraphFromAsset=true" }, With(ChainAsset, "_numVerticesPerNode=4", ":GenerateMesh")));
            Assert.Equal(12, MeshOf("Grown").vertexCount);
            Assert.Equal(2 * 4 * 6, MeshOf("Grown").triangles.Length);
        }

        [Fact]
        public void SCMeshGenerator_meshes_as_many_connected_nodes_as_its_vertex_buffer_holds()
        {
            // 120000 nodes of 8 ring points fill under half the vertex buffer and need 5.76 million indices.
            var nodes = new List<SCNode> { new SCNode(Vector3.zero, -1, -1) };
            for (int i = 1; i < 120000; i++)
                nodes.Add(new SCNode(new Vector3(i, 1, 0), 0, 0));
            var mesh = new Mesh();
            new SCMeshGenerator().Generate(mesh, nodes, numVerticesPerNode: 8);
            // 960000 vertices exceed the 65535 a 16-bit index buffer can address, so this count
            // holds only with 32-bit indices.
            Assert.Equal(120000 * 8, mesh.vertexCount);
            Assert.Equal(119999 * 8 * 6, mesh.triangles.Length);
        }

        [Fact]
        public void SCMeshGenerator_gives_roots_only_graphs_finite_rings_of_the_min_thickness()
        {
            // Initialize without any simulation leaves only the three roots, none with a parent to
            // orient its ring.
            Host.Run("+Vines", "SpaceColonizationBehaviour", "_system=new:SCGroundVinesBuilder", "_system._numberOfRootNodes=3", ":Initialize",
                     "SCMeshGeneratorComponent", "_colonizer=#Vines", "_numVerticesPerNode=4", "_minThickness=0.25", ":GenerateMesh");
            var nodes = Get<SpaceColonizationBehaviour>("Vines").Nodes;
            var vertices = MeshOf("Vines").vertices;
            Assert.Equal(12, vertices.Length);
            for (int i = 0; i < vertices.Length; i++)
                Assert.Equal(0.25f, Vector3.Distance(nodes[i / 4].Position, vertices[i]), 4);
        }

        // ---- space-colonization step rules ----

        private static SCTreeBuilder System(bool open, IEnumerable<SCAttractor> attractors, params SCNode[] nodes)
        {
            // A blend weight of 0 makes each step follow the attractors alone, ignoring the
            // previous branch direction.
            var system = new SCTreeBuilder();
            system.ApplySettings(open, attractorKillDistance: 0.05f, attractorInfluenceDistance: 3f, nodeStep: 0.1f, previousBranchAngleBlendWeight: 0f);
            system.Initialize(attractors, nodes);
            return system;
        }

        [Fact]
        public void A_step_grows_each_influenced_node_toward_its_attractors_mean_in_a_closed_system_and_only_the_closest_in_an_open_one()
        {
            SCAttractor[] Attractors() => new[] { new SCAttractor(new Vector3(1, 1, 0), 3f), new SCAttractor(new Vector3(1, -1, 0), 3f) };
            SCNode[] Roots() => new[] { new SCNode(Vector3.zero, -1, -1), new SCNode(new Vector3(-1, 0, 0), -1, -1) };

            // Worked: from the origin the unit vectors to (1, 1) and (1, −1) average along +x,
            // giving (0.1, 0, 0); from (−1, 0) the vectors (2, ±1)/√5 also average along +x,
            // giving (−0.9, 0, 0).
            var closed = System(false, Attractors(), Roots());
            closed.SimulateStep();
            Assert.Equal(4, closed.Nodes.Count);
            Near(new Vector3(0.1f, 0, 0), closed.Nodes[2].Position);
            Near(new Vector3(-0.9f, 0, 0), closed.Nodes[3].Position);
            Assert.Equal(new[] { 2 }, closed.Nodes[0].ChildIndices);
            Assert.Equal((0, 1), (closed.Nodes[2].ParentIndex, closed.Nodes[2].Depth));
            Assert.Equal(1, closed.Nodes[0].GetChildDepth());

            // In the open system each attractor serves only its closest node; the origin is √2
            // from both, nearer than the other root's √5, so only it grows.
            var open = System(true, Attractors(), Roots());
            open.SimulateStep();
            Assert.Equal(3, open.Nodes.Count);
            Near(new Vector3(0.1f, 0, 0), open.Nodes[2].Position);
        }

        [Fact]
        public void Attractors_influence_strictly_inside_their_range_and_die_at_the_kill_distance()
        {
            // The attractor sits exactly at the influence distance of 3, which does not count, so
            // nothing grows.
            var edge = System(false, new[] { new SCAttractor(new Vector3(3, 0, 0), 3f) }, new SCNode(Vector3.zero, -1, -1));
            edge.SimulateStep();
            Assert.Single(edge.Nodes);

            var system = new SCTreeBuilder();
            system.ApplySettings(false, attractorKillDistance: 0.5f, attractorInfluenceDistance: 3f, nodeStep: 0.1f, previousBranchAngleBlendWeight: 0f);
            system.Initialize(new[] { new SCAttractor(new Vector3(1, 0, 0), 3f), new SCAttractor(new Vector3(0, 2, 0), 3f) }, new[] { new SCNode(Vector3.zero, -1, -1) });
            // The added node is 0.5 from the attractor at (1, 0, 0), exactly the kill distance,
            // which removes it, while (0, 2, 0), about 2.06 away, stays.
            system.AddNode(new SCNode(new Vector3(0.5f, 0, 0), 0, 0));
            Assert.Equal(new Vector3(0, 2, 0), system.Attractors.Single().Position);
            Assert.Equal(1, system.MaxDepth);
        }

        [Fact]
        public void Simulate_reports_why_it_stopped()
        {
            Assert.Equal(SCSimulationStopReason.NotInitialized, new SCTreeBuilder().Simulate(10).StopReason);
            Assert.Equal(SCSimulationStopReason.NoNodesAvailable, System(false, new[] { new SCAttractor(Vector3.one, 3f) }).Simulate(10).StopReason);

            // Worked: five steps of 0.1 reach (0, 0.5, 0), within the kill distance, so the
            // attractor dies and the run stops at the root plus 5 nodes.
            var reached = System(false, new[] { new SCAttractor(new Vector3(0, 0.5f, 0), 3f) }, new SCNode(Vector3.zero, -1, -1)).Simulate(100);
            Assert.Equal((SCSimulationStopReason.NoAttractorsRemaining, 5, 6, 0), (reached.StopReason, reached.ExecutedSteps, reached.NodeCount, reached.RemainingAttractors));

            var far = System(false, new[] { new SCAttractor(new Vector3(0, 2.5f, 0), 3f) }, new SCNode(Vector3.zero, -1, -1));
            Assert.Equal(SCSimulationStopReason.CompletedRequestedSteps, far.Simulate(3).StopReason);
            far.ApplySimulationGuards(maxNodeCount: 100, maxNewNodesPerStep: 10, maxStalledSteps: 2, stopWhenAttractorsUnchanged: true);
            // The attractor never changes, so with two stalled steps allowed the run stops after
            // two more: 1 root + 3 + 2 = 6 nodes.
            var stalled = far.Simulate(100);
            Assert.Equal((SCSimulationStopReason.MaxStalledStepsReached, 2, 6), (stalled.StopReason, stalled.ExecutedSteps, stalled.NodeCount));

            var crowd = System(false, new[] { new SCAttractor(new Vector3(0, 2.5f, 0), 3f) }, new SCNode(Vector3.zero, -1, -1), new SCNode(Vector3.right, -1, -1), new SCNode(-Vector3.right, -1, -1));
            // Three roots would each grow a node, but only 2 are allowed per step; the cap of 4 is
            // exceeded after that step, so the run stops at 5 nodes with the clamp flagged.
            crowd.ApplySimulationGuards(maxNodeCount: 4, maxNewNodesPerStep: 2, maxStalledSteps: 8, stopWhenAttractorsUnchanged: false);
            var capped = crowd.Simulate(100);
            Assert.Equal((SCSimulationStopReason.MaxNodeCountReached, 1, 5, true), (capped.StopReason, capped.ExecutedSteps, capped.NodeCount, capped.ClampedNewNodesPerStep));
            Assert.Equal(capped, crowd.LastSimulationResult);
        }

        [Fact]
        public void Constraints_adjust_the_segment_end_or_turn_it_within_the_fallback_cone()
        {
            var system = System(false, new[] { new SCAttractor(new Vector3(0, 2, 0), 3f) }, new SCNode(Vector3.zero, -1, -1));
            // Straight-up segments fail the validator, so the step turns 15 degrees off the
            // attractor direction: y = 0.1 · cos 15° while the length stays 0.1.
            system.SetSegmentValidator((start, end) => (end - start).normalized.y < 0.999f);
            system.SimulateStep();
            Assert.Equal(2, system.Nodes.Count);
            Assert.Equal(0.1f * Mathf.Cos(15f * Mathf.Deg2Rad), system.Nodes[1].Position.y, 5);
            Assert.Equal(0.1f, system.Nodes[1].Position.magnitude, 5);

            // With every segment rejected, including the turned fallback, the step adds no node.
            system.SetSegmentValidator((start, end) => false);
            system.SimulateStep();
            Assert.Equal(2, system.Nodes.Count);

            system.SetSegmentValidator(null);
            // The validator is cleared and the adjuster moves each segment end to z = 1, which the
            // new node takes.
            system.SetSegmentEndAdjuster((start, end) => new Vector3(end.x, end.y, 1f));
            system.SimulateStep();
            Assert.Equal(1f, system.Nodes[2].Position.z);
        }

        // ---- L-system rules ----

        private static LSystemConfiguration Config(string axiom, int iterations, params (char, string)[] rules) => new LSystemConfiguration
        {
            Axiom = axiom, Iterations = iterations, Rules = rules.Select(r => new LSystemRule { Variable = r.Item1, Rule = r.Item2 }).ToList()
        };

        [Fact]
        public void LSystemGenerator_rewrites_every_symbol_in_parallel_with_its_first_rule_once_per_iteration()
        {
            var generator = new LSystemGenerator();
            // Worked: X becomes F[+X][-X]FX, then in one pass each F doubles and each X expands
            // again, giving the string shown.
            Assert.Equal("FF[+F[+X][-X]FX][-F[+X][-X]FX]FFF[+X][-X]FX",
                generator.Generate(Config("X", 2, ('X', "F[+X][-X]FX"), ('F', "FF"))));
            // B's rule applies only to the original B, not to the B that A just produced; + has no
            // rule and is copied; the second rule for A is ignored.
            Assert.Equal("AB+A", generator.Generate(Config("A+B", 1, ('A', "AB"), ('B', "A"), ('A', "unused"))));
            Assert.Equal("A", generator.Generate(Config("A", 0, ('A', "AB"))));
        }

        private static LSystemParser Parse(string formula)
        {
            var parser = new LSystemParser();
            // Right angles and unit length keep every turtle end on whole coordinates.
            parser.Build(formula, new LSystemVisualisationConfiguration { Angle = 90f, Length = 1f });
            return parser;
        }

        [Fact]
        public void LSystemParser_walks_the_turtle_turning_about_its_own_axes()
        {
            // The turtle starts heading +z: + and - yaw right and left, { and } pitch down and up,
            // < rolls without changing the heading, B steps back, and | turns around.
            var ends = new[] { "F", "+F", "-F", "{F", "}F", "<F", "B", "+|F", "{+F" }
                .Select(f => Parse(f).Connections.Last().End).ToArray();
            Vector3 left = -Vector3.right, down = -Vector3.up;
            var expected = new[] { Vector3.forward, Vector3.right, left, down, Vector3.up, Vector3.forward, Vector3.back, left, Vector3.right };
            // {+F ends at +x because, after pitching down, the yaw turns about the turtle's own up
            // axis rather than the world's.
            for (int i = 0; i < ends.Length; i++) Near(expected[i], ends[i]);
        }

        [Fact]
        public void LSystem_turn_around_sends_the_next_step_back_along_the_last_one()
        {
            // The empty rule list leaves the axiom as drawn; the step after | retraces the second
            // segment back to node 1.
            Host.Run("+Tree", "ProceduralLSystemGraphProviderComponent", "_configuration.Axiom=F+F|F", "_configuration.Rules=",
                     "_visualisationConfiguration.Angle=30", "_visualisationConfiguration.Length=1", "_centerGraph=false");
            Assert.True(Get<ProceduralLSystemGraphProviderComponent>("Tree").TryGetBranchGraph(out var graph));
            Near(graph.Nodes[1].Position, graph.Nodes[3].Position);
        }

        [Fact]
        public void LSystemParser_pushes_and_pops_branches_into_the_graph_and_records_decorations()
        {
            // Worked: F reaches (0, 0, 1); the branch turns right to (1, 0, 1), leaves a
            // decoration, turns back and reaches (1, 0, 2); after both pops F continues to (0, 0,
            // 2), and X draws nothing.
            var parser = Parse("F[+F*[-F]]F*X");
            var connections = parser.Connections.ToArray();
            Assert.Equal(new[] { 0, 1, 2, 0 }, connections.Select(c => c.StackDepth));
            Near(new Vector3(1, 0, 2), connections[2].End);
            Near(new Vector3(0, 0, 2), connections[3].End);

            var decorations = parser.Decorations.ToArray();
            Assert.Equal(new[] { 1, 0 }, decorations.Select(d => d.StackDepth));
            Near(new Vector3(1, 0, 1), decorations[0].Position);
            Near(Vector3.right, decorations[0].Rotation * Vector3.forward);
            Near(new Vector3(0, 0, 2), decorations[1].Position);

            var nodes = parser.BranchGraph.Nodes;
            // Node 4 hangs off node 1 because the pops return the turtle to the node at (0, 0, 1).
            Assert.Equal(new[] { -1, 0, 1, 2, 1 }, nodes.Select(n => n.ParentIndex));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, nodes.Select(n => n.GenerationStep));

            // Building again replaces the earlier results; f moves to (0, 0, 1) without a
            // connection, leaving a second root there for F to grow from.
            parser.Build("fF", new LSystemVisualisationConfiguration());
            Assert.Single(parser.Connections);
            Assert.Empty(parser.Decorations);
            Assert.Equal(new[] { -1, -1, 1 }, parser.BranchGraph.Nodes.Select(n => n.ParentIndex));
            Near(new Vector3(0, 0, 1), parser.BranchGraph.Nodes[1].Position);

            // An unmatched ] throws instead of popping an empty stack.
            Assert.Throws<InvalidOperationException>(() => Parse("F]F"));
        }
    }
}

using System;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.Rendering;
using Velocity.MeshGenerator;
using Xunit;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>
    /// RuntimeGeometricMeshGenerator from the host, a test per generator family, the
    /// modifier stack, rebuilds and the error paths.
    /// </summary>
    public class MeshGeneratorTests
    {
        private static string[] Shape(int generator, params string[] more)
            => new[] { "+Shape", "RuntimeGeometricMeshGenerator", "GeneratorIndex=" + generator }.Concat(more).ToArray();

        private static Mesh ShapeMesh() => Get<MeshFilter>("Shape").sharedMesh;

        private static Mesh Build(int generator, params string[] more)
        {
            Host.Run(Shape(generator, more.Concat(new[] { "@4" }).ToArray()));
            return ShapeMesh();
        }

        /// <summary>
        /// The helicoid with no turn is a flat 2 x 2 plate in the xy plane (x across, y along),
        /// facing +z: easy to check modifiers on.
        /// </summary>
        private static readonly string[] Plate =
            { "HelicoidSettings.Turns=0", "HelicoidSettings.LengthSegments=8", "HelicoidSettings.WidthSegments=4" };

        private static Vector3 Extents(Mesh mesh) => mesh.bounds.max - mesh.bounds.center;

        private static void AssertWellFormed(Mesh mesh, string name)
        {
            Assert.Equal(name + "_Runtime", mesh.name);
            var vertices = mesh.vertices;
            Assert.True(vertices.Length > 0);
            Assert.Equal(vertices.Length, mesh.normals.Length);
            Assert.Equal(vertices.Length, mesh.uv.Length);
            Assert.All(vertices, v => Assert.True(float.IsFinite(v.x) && float.IsFinite(v.y) && float.IsFinite(v.z), $"vertex {v}"));
            Assert.All(mesh.triangles, i => Assert.InRange(i, 0, vertices.Length - 1));
        }

        /// <summary>
        /// Share of (non-sliver) triangles whose face normal, Cross(b - a, c - a) in Unity's
        /// clockwise-front winding, agrees with their vertex normals.
        /// </summary>
        private static double WindingAgreement(Mesh mesh)
        {
            var v = mesh.vertices;
            var n = mesh.normals;
            var t = mesh.triangles;
            int counted = 0, agreeing = 0;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 face = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                if (face.magnitude < 1e-5f)
                    continue;
                counted++;
                if (Vector3.Dot(face, n[t[i]] + n[t[i + 1]] + n[t[i + 2]]) > 0f)
                    agreeing++;
            }

            return (double)agreeing / counted;
        }

        /// <summary>Per vertex, the area-weighted sum of its triangles' face normals.</summary>
        private static Vector3[] FaceNormalSums(Mesh mesh)
        {
            var v = mesh.vertices;
            var t = mesh.triangles;
            var sums = new Vector3[v.Length];
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 face = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                for (int k = 0; k < 3; k++)
                    sums[t[i + k]] += face;
            }

            return sums;
        }

        /// <summary>Angle, in degrees, between a vertex normal and its face normal sum.</summary>
        private static float Deviation(Vector3 faceSum, Vector3 normal)
            => Mathf.Acos(Mathf.Clamp(Vector3.Dot(faceSum.normalized, normal), -1f, 1f)) * Mathf.Rad2Deg;

        /// <summary>
        /// Mean angle, in degrees, between a vertex normal and the area-weighted sum of its
        /// triangles' face normals.
        /// </summary>
        private static float MeanNormalDeviation(Mesh mesh)
        {
            var sums = FaceNormalSums(mesh);
            var n = mesh.normals;
            return Enumerable.Range(0, sums.Length).Where(i => sums[i].sqrMagnitude > 1e-12f).Average(i => Deviation(sums[i], n[i]));
        }

        /// <summary>
        /// Angle, in degrees, between a vertex's normal and the area-weighted sum of the faces
        /// around it.
        /// </summary>
        private static float NormalDeviation(Mesh mesh, int vertex) => Deviation(FaceNormalSums(mesh)[vertex], mesh.normals[vertex]);

        /// <summary>
        /// Outward from the bounds' centre, or for a surface turned about y (whose flaring ends
        /// lean toward its middle) from the axis at the vertex's height.
        /// </summary>
        private static void AssertFacesOutward(Mesh mesh, double minimumAgreement = 1.0, bool fromAxis = false)
        {
            var v = mesh.vertices;
            var n = mesh.normals;
            Vector3 Centre(Vector3 p) => fromAxis ? new Vector3(0f, p.y, 0f) : mesh.bounds.center;
            double meanDot = Enumerable.Range(0, v.Length).Average(i => Vector3.Dot(n[i], v[i] - Centre(v[i])));
            Assert.True(meanDot > 0.1, $"{mesh.name}: mean dot(normal, vertex - centre) = {meanDot}");
            Assert.True(WindingAgreement(mesh) >= minimumAgreement, $"{mesh.name}: winding agrees on {WindingAgreement(mesh):P2}");
        }

        [Theory]
        [InlineData(0, "Torus", 1089)]
        [InlineData(1, "Torus Knot Tube", 241 * 17)]
        public void Tube_generators_build_closed_outward_tubes(int generator, string name, int vertexCount)
        {
            // A stretched tube still faces out: normals go by the inverse scale.
            var output = Host.Run(Shape(generator, "Scale=2,1,0.5", "@2"));
            var mesh = ShapeMesh();
            AssertWellFormed(mesh, name);
            Assert.Equal(vertexCount, mesh.vertexCount);
            AssertFacesOutward(mesh);
            Assert.InRange(MeanNormalDeviation(mesh), 0f, 5f);
            Assert.Contains($"Mesh '{name}_Runtime' vertices={vertexCount}", output);
        }

        [Fact]
        public void Torus_open_arc_gets_end_caps_and_Scale_stretches_it_with_outward_normals()
        {
            var mesh = Build(0, "TorusSettings.Variant=OpenArc", "TorusSettings.ArcDegrees=180", "Scale=2,1,0.5");
            // 33 x 33 grid; each cap adds a centre, its own 33 rim vertices and 32 fan triangles.
            Assert.Equal(1089 + 2 * 34, mesh.vertexCount);
            Assert.Equal((2048 + 64) * 3, mesh.triangles.Length);
            Near(new Vector3(2.7f, .35f, .3375f), Extents(mesh), 1e-3f);
            // The tube lies on the +z side of both open ends, so both caps face -z, and so do the
            // normals at all their vertices.
            var v = mesh.vertices;
            var n = mesh.normals;
            var t = mesh.triangles;
            for (int i = 2048 * 3; i < t.Length; i += 3)
            {
                Assert.True(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).z < 0f);
                Assert.All(new[] { t[i], t[i + 1], t[i + 2] }, j => Assert.True(n[j].z < -.99f, $"normal {n[j]} at {j}"));
            }
        }

        [Theory]
        [InlineData(2, "Superformula Surface")]
        [InlineData(3, "Displaced Superquadric")]
        [InlineData(10, "Noise Displaced Sphere")]
        [InlineData(11, "Spiked Ball")]
        public void Closed_round_generators_face_outward(int generator, string name)
        {
            var mesh = Build(generator);
            AssertWellFormed(mesh, name);
            // Ridged noise folds a few slivers at its creases.
            AssertFacesOutward(mesh, .995);
        }

        [Theory]
        [InlineData(6, "Seashell")]
        [InlineData(9, "Lathe", "LatheMeshSettings.Profile=Vase")]
        [InlineData(9, "Lathe", "LatheMeshSettings.Profile=Hourglass")]
        [InlineData(9, "Lathe", "LatheMeshSettings.Profile=Pod")]
        [InlineData(9, "Lathe", "LatheMeshSettings.Profile=ColumnWave")]
        public void Turned_and_coiled_generators_face_outward(int generator, string name, params string[] settings)
        {
            var mesh = Build(generator, settings);
            AssertWellFormed(mesh, name);
            AssertFacesOutward(mesh, fromAxis: generator == 9);
        }

        [Theory]
        [InlineData(4, "Mobius Strip")]
        [InlineData(5, "Klein Bottle")]
        [InlineData(7, "Helicoid")]
        [InlineData(8, "Roman Surface")]
        public void One_sided_and_open_generators_build_consistent_surfaces(int generator, string name)
        {
            var mesh = Build(generator);
            AssertWellFormed(mesh, name);
            Assert.True(WindingAgreement(mesh) > .99);
            Assert.True(Extents(mesh).magnitude > .5f);
        }

        [Theory]
        // Mobius strip: a quarter lap round, on the centre line, where the strip leans 45 degrees.
        [InlineData(4, 6 * 193 + 48)]
        // Mobius strip: on the seam, where the strip's two ends meet face to back.
        [InlineData(4, 6 * 193)]
        // Spiked ball: ring 5, on the flank of the spike at the top pole.
        [InlineData(11, 1 + 4 * 193 + 10)]
        // The plate bent toward +z: at y = 0.75 (column 7 of 9, middle row) it has turned 45 degrees.
        [InlineData(7, 2 * 9 + 7, "HelicoidSettings.Turns=0", "HelicoidSettings.LengthSegments=8", "HelicoidSettings.WidthSegments=4",
            "@1", ":AddModifier=0", "Modifiers.0.Settings.BendDirection=Z")]
        // The torus tapered up y: ring 8, tube 4, on the tube's upper slope.
        [InlineData(0, 8 * 33 + 4, "@1", ":AddModifier=1")]
        public void The_normal_at_a_vertex_is_perpendicular_to_the_surface_there(int generator, int vertex, params string[] items)
        {
            Assert.InRange(NormalDeviation(Build(generator, items), vertex), 0f, 3f);
        }

        [Fact]
        public void A_pole_vertex_whose_own_faces_have_no_area_takes_the_poles_normal()
        {
            // The superformula surface's bottom pole row: vertices 0 to 160 at one point.
            var normals = Build(2).normals;
            Near(normals[0], normals[160]);
        }

        [Fact]
        public void Flat_normals_split_the_triangles_and_past_65535_vertices_use_32_bit_indices()
        {
            var mesh = Build(11, "SmoothNormals=false");
            Assert.Equal(mesh.triangles.Length, mesh.vertexCount);
            Assert.Equal(IndexFormat.UInt32, mesh.indexFormat);
            Assert.Equal(1.0, WindingAgreement(mesh), 3);
            Assert.Equal(IndexFormat.UInt16, Build(0, "SmoothNormals=false").indexFormat);
        }

        [Fact]
        public void A_settings_change_rebuilds_on_a_later_frame_no_sooner_than_the_rate_limit()
        {
            // Built at frame 1; the change at frame 3 is 1/30 s later, under 1/20 s, so it waits a frame.
            Host.Run(Shape(0, "@2", "TorusSettings.MajorRadius=2", "@1"));
            Assert.Equal(1.35f, Extents(ShapeMesh()).x, 3);
            Frames(1);
            Assert.Equal(2.35f, Extents(ShapeMesh()).x, 3);

            Host.Run(Shape(0, "MaxUpdatesPerSecond=0", "@2", "TorusSettings.MajorRadius=2", "@1"));
            Assert.Equal(2.35f, Extents(ShapeMesh()).x, 3);

            // A script edit with no OnValidate is caught by the fingerprint; the old mesh is destroyed.
            var old = ShapeMesh();
            Get<RuntimeGeometricMeshGenerator>("Shape").TorusSettings.MinorRadius = .5f;
            Frames(1);
            Assert.Equal(.5f, Extents(ShapeMesh()).y, 3);
            Assert.True(old == null);

            // A duplicate builds its own mesh and leaves the one its original shows.
            var original = ShapeMesh();
            var copy = UnityEngine.Object.Instantiate(GameObject.Find("Shape"), Vector3.zero, Quaternion.identity);
            Frames(1);
            Assert.True(original != null);
            Assert.NotSame(original, copy.GetComponent<MeshFilter>().sharedMesh);
        }

        [Fact]
        public void SetGenerator_AddModifier_ClearModifiers_and_GenerateNow()
        {
            var output = Host.Run(Shape(0, "@1", ":SetGenerator=9", ":AddModifier=1", ":GenerateNow"));
            Assert.Contains("AddModifier returned RuntimeMeshModifierSlot { ModifierIndex=1, Settings=TaperSettings", output);
            Assert.Equal("Lathe_Runtime", ShapeMesh().name);
            Assert.Equal(.45f, Extents(ShapeMesh()).x, 2);

            Host.Run(Shape(0, "@1", ":SetGenerator=9", ":AddModifier=1", ":GenerateNow", ":ClearModifiers", ":GenerateNow"));
            Assert.Equal(.57f, Extents(ShapeMesh()).x, 2);

            Host.Run(Shape(0, "@1", ":SetGenerator=99", ":GenerateNow"));
            Assert.Equal("Spiked Ball_Runtime", ShapeMesh().name);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(4)]
        [InlineData(5)]
        public void Each_modifier_moves_the_vertices_as_its_settings_say(int modifier)
        {
            var plain = Build(7, Plate).vertices;
            var moved = Build(7, Plate.Concat(new[] { "@1", ":AddModifier=" + modifier }).ToArray()).vertices;
            Assert.Equal(plain.Length, moved.Length);

            for (int i = 0; i < plain.Length; i++)
            {
                Vector3 p = plain[i];
                switch (modifier)
                {
                    case 0:
                        // Bend, defaults: Y bends over 2 units through 120 degrees; x keeps its offset from the arc.
                        float angle = 120f * Mathf.Deg2Rad, radius = 2f / angle, theta = p.y / 2f * angle;
                        Near(new Vector3((radius + p.x) * Mathf.Cos(theta) - radius, (radius + p.x) * Mathf.Sin(theta), 0f), moved[i]);
                        break;
                    case 1:
                        // Taper, defaults: x shrinks from 1 at y = 0 to 0.25 at y = 2.
                        Near(new Vector3(p.x * Mathf.Lerp(1f, .25f, Mathf.Clamp01(p.y / 2f)), p.y, 0f), moved[i]);
                        break;
                    case 2:
                        // Axis Twist, defaults: 180 degrees about up at 2 units from the origin.
                        Near(Quaternion.AngleAxis(180f * Mathf.Clamp01(p.magnitude / 2f), Vector3.up) * p, moved[i]);
                        break;
                    case 4:
                        // Radial Wave, defaults: along the +z normal by 0.15 sin(6 |x|).
                        Near(p + new Vector3(0f, 0f, .15f * Mathf.Sin(6f * Mathf.Abs(p.x))), moved[i]);
                        break;
                    case 5:
                        // Spherize, defaults: halfway to the unit sphere; the centre vertex stays.
                        Near(p.sqrMagnitude < 1e-6f ? p : Vector3.Lerp(p, p.normalized, .5f), moved[i]);
                        break;
                }
            }
        }

        [Fact]
        public void NoiseDisplace_pushes_along_the_normals_by_at_most_Amount_for_every_noise_type()
        {
            var plain = Build(7, Plate).vertices;
            foreach (MeshNoiseType type in Enum.GetValues(typeof(MeshNoiseType)))
            {
                var moved = Build(7, Plate.Concat(new[] { "@1", ":AddModifier=3", "Modifiers.0.Settings.NoiseType=" + type }).ToArray()).vertices;
                for (int i = 0; i < plain.Length; i++)
                {
                    Near(new Vector3(plain[i].x, plain[i].y, 0f), new Vector3(moved[i].x, moved[i].y, 0f));
                    Assert.InRange(moved[i].z, -.15f, .15f);
                }

                Assert.True(moved.Select(v => v.z).Distinct().Count() > plain.Length / 4, $"{type} noise is nearly flat");
            }
        }

        [Fact]
        public void The_stack_runs_in_order_and_a_disabled_slot_changes_nothing_and_is_not_checked()
        {
            var plain = Build(7, Plate).vertices;
            var moved = Build(7, Plate.Concat(new[] { "@1", ":AddModifier=5", "Modifiers.0.Settings.Amount=1", ":AddModifier=1",
                ":AddModifier=0", "Modifiers.2.Settings.Axis=X", "Modifiers.2.Enabled=false" }).ToArray()).vertices;

            for (int i = 0; i < plain.Length; i++)
            {
                Vector3 p = plain[i].sqrMagnitude < 1e-6f ? plain[i] : plain[i].normalized;
                Near(new Vector3(p.x * Mathf.Lerp(1f, .25f, Mathf.Clamp01(p.y / 2f)), p.y, p.z), moved[i]);
            }
        }

        [Theory]
        [InlineData(0, "Tube Segments must be at least 3.", "TorusSettings.MinorSegments=2")]
        [InlineData(0, "Tube Radius Y must be greater than zero.", "TorusSettings.Variant=EllipticalTube", "TorusSettings.TubeRadiusY=0")]
        [InlineData(6, "Turns must be greater than zero.", "SeashellSettings.Turns=0")]
        [InlineData(9, "Height must be greater than zero.", "LatheMeshSettings.Height=0")]
        [InlineData(0, "Axis and Bend Direction must be different.", ":AddModifier=0", "Modifiers.0.Settings.Axis=X")]
        [InlineData(0, "Distance must be greater than zero.", ":AddModifier=1", "Modifiers.0.Settings.Distance=0")]
        [InlineData(0, "Axis must not be zero.", ":AddModifier=2", "Modifiers.0.Settings.Axis=0,0,0")]
        [InlineData(0, "Octaves must be at least 1.", ":AddModifier=3", "Modifiers.0.Settings.Octaves=0")]
        [InlineData(0, "Radius must be greater than zero.", ":AddModifier=5", "Modifiers.0.Settings.Radius=0")]
        public void Invalid_settings_throw_their_message_and_build_nothing(int generator, string message, params string[] items)
        {
            var output = Host.Run(Shape(generator, items.Concat(new[] { ":GenerateNow" }).ToArray()));
            Assert.Contains("InvalidOperationException: " + message + " (in RuntimeGeometricMeshGenerator.GenerateNow)", output);
            Assert.Null(ShapeMesh());
        }
    }
}

/*
 * Checks the strange-attractor components against a Lorenz reference that the tests compute
 * themselves. Run builds one GameObject named "Attr" through Host.Run, and the Provider and
 * Traverser accessors then read components off that object. Most assertions compare the provider's
 * particle data, point path or traverser state with points from the Lorenz helper, using the
 * Length and At helpers for distances along the polyline. The same skip of 100 and count of 2000
 * must be used on both sides for those comparisons to line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Code.General;
using Assets.Code.StrangeAttractors.ComputeAttractors;
using Assets.TheDemo.Scripts.StrangeAttractors;
using Example;
using UnityEngine;
using Velocity.Code.Util;
using Xunit;
using static Tests.TestScene;

namespace Tests
{
    /// <summary>The jobs (strange attractor provider, path traverser mapper, LorenzAttractor) run from the host, and the rules they rest on.</summary>
    public class StrangeAttractorTests
    {
        /// <summary>
        /// Used both as _numParticles and as the reference count; the iteration-index colour mode
        /// divides the particle index by it.
        /// </summary>
        private const int Count = 2000;

        // One GameObject holds the Lorenz provider, the VFX and the StrangeAttractorProvider; the provider reference is set
        // last, since every inspector edit runs Calculate, which does nothing until there is a provider.
        private static string Run(string[] settings, params string[] after)
            => Host.Run(new[] { "+Attr", "LorenzPointCloudProvider", "VisualEffect", "StrangeAttractorProvider", "_vfx=#Attr",
                                $"_numParticles={Count}", "_skipInitialParticles=100" }
                        .Concat(settings).Append("AttractorProvider=#Attr").Concat(after).ToArray());

        /// <summary>
        /// Looked up on every access, so each read sees the object from the most recent Host.Run.
        /// </summary>
        private static StrangeAttractorProvider Provider => Get<StrangeAttractorProvider>("Attr");
        private static ParticlePathTraverser Traverser => Get<ParticlePathTraverser>("Attr");
        /// <summary>
        /// Counts only whole lines equal to the text, with an optional trailing \r so CRLF output
        /// still matches; for "Calculate\r\nCalculated" and "Calculate" the count is 1.
        /// </summary>
        private static int Lines(string output, string line) => Regex.Matches(output, "^" + Regex.Escape(line) + "\r?$", RegexOptions.Multiline).Count;

        /// <summary>
        /// Runs LorenzAttractor directly with the given Rho and skip and drops the fourth
        /// component, giving the positions the provider should reproduce.
        /// </summary>
        private static List<Vector3> Lorenz(int count, int skip, float rho = 28f)
        {
            var attractor = new LorenzAttractor { Rho = rho };
            attractor.Initialize();
            var points = new List<Vector4>();
            attractor.StrangeAttractors(count, points, true, skip);
            return points.Select(p => new Vector3(p.x, p.y, p.z)).ToList();
        }

        /// <summary>
        /// Sums the segment lengths; a list of zero or one point gives 0.
        /// </summary>
        private static float Length(List<Vector3> points)
        {
            float length = 0f;
            for (int i = 1; i < points.Count; i++) length += Vector3.Distance(points[i - 1], points[i]);
            return length;
        }

        /// <summary>The point the given distance along the polyline.</summary>
        private static Vector3 At(List<Vector3> points, float distance)
        {
            // Steps k forward, taking each passed segment's length off the distance until the rest
            // fits in segment k; the distance must not exceed the total length, or k runs past the
            // end. For (0,0,0), (1,0,0), (3,0,0) and distance 2: 2 > 1 leaves 1 with k = 1, 1 fits
            // in the 2-long segment, and the lerp at 0.5 gives (2,0,0).
            int k = 0;
            while (distance > Vector3.Distance(points[k], points[k + 1])) distance -= Vector3.Distance(points[k], points[++k]);
            return Vector3.Lerp(points[k], points[k + 1], distance / Vector3.Distance(points[k], points[k + 1]));
        }

        /// <summary>
        /// The tolerance is relative above magnitude 1 and absolute below it: expected 500 allows
        /// 0.05, expected 0.2 allows 1e-4.
        /// </summary>
        private static void Near(float expected, float actual, float tolerance = 1e-4f)
            => Assert.True(Math.Abs(expected - actual) <= tolerance * Math.Max(1f, Math.Abs(expected)), $"expected {expected}, got {actual}");

        // ---- the jobs ----

        [Fact]
        public void Calculate_fills_the_particles_from_the_lorenz_provider_and_hands_the_buffer_to_the_vfx()
        {
            // CalculateOnlyOnce is off so the :Calculate button call recalculates rather than
            // being skipped.
            var output = Run(new[] { "CalculateOnlyOnce=false" }, "@2", ":Calculate");

            var data = Provider.GetParticleData();
            // The reference skips 100 to match _skipInitialParticles=100.
            Assert.Equal(Lorenz(Count, 100), data.Select(d => d.Position).ToList());
            // The first particle has no predecessor, so its velocity is the fixed Vector3.forward
            // instead of a difference.
            Assert.Equal(Vector3.forward, data[0].Velocity);
            // Every later velocity is the step from the previous position, not the Lorenz
            // derivative.
            for (int i = 1; i < data.Count; i++) Assert.Equal(data[i].Position - data[i - 1].Position, data[i].Velocity);
            // The buffer line shows all 2000 particles handed to the VFX.
            Assert.Contains("SourceParticles=GraphicsBuffer Structured count=2000 stride=32 nonZero=2000", output);
            // the reference, OnEnable and the button each calculate
            Assert.Equal(3, Lines(output, "Calculate") - Lines(output, "Error: NullReferenceException: Object reference not set to an instance of an object. (in StrangeAttractorProvider.OnValidate)"));
        }

        /// <summary>
        /// The nine modes cover every branch of the switch below; the discard branch stands for
        /// Texture_CylindericalCoordinates.
        /// </summary>
        [Theory]
        [InlineData(AttractorColorAlgorithm.Gradient_Velocity)]
        [InlineData(AttractorColorAlgorithm.Gradient_DistanceFromOrigin)]
        [InlineData(AttractorColorAlgorithm.Gradient_IterationIndex)]
        [InlineData(AttractorColorAlgorithm.Gradient_Curvature)]
        [InlineData(AttractorColorAlgorithm.Gradient_OrbitalEnergy)]
        [InlineData(AttractorColorAlgorithm.Texture_VelocityXY)]
        [InlineData(AttractorColorAlgorithm.Texture_VelocityXZ)]
        [InlineData(AttractorColorAlgorithm.Texture_PhaseSpaceMapping)]
        [InlineData(AttractorColorAlgorithm.Texture_CylindericalCoordinates)]
        public void Each_colour_mode_maps_its_measure_into_the_uv(AttractorColorAlgorithm mode)
        {
            // Clamping is off so the raw measures can be compared; clamping is checked separately.
            Run(new[] { $"ColorAlgorithm={mode}", "colorSettings.clampUVToZeroOne=false" });

            var data = Provider.GetParticleData();
            // Samples every 97th particle, index 0 included.
            for (int i = 0; i < data.Count; i += 97)
            {
                Vector3 p = data[i].Position, v = data[i].Velocity;
                // The angle in radians between consecutive velocities; the clamp keeps Acos inside
                // its domain when rounding pushes the dot product past ±1, and the first particle
                // has no predecessor, so it gets 0.
                float curvature = i == 0 ? 0f : MathF.Acos(Math.Clamp(Vector3.Dot(data[i - 1].Velocity.normalized, v.normalized), -1f, 1f));
                // For example Texture_VelocityXY with v = (1, -1, 0) expects (1, 0); the
                // cylindrical case maps Atan2's range [-π, π] onto [0, 1].
                Vector2 expected = mode switch
                {
                    AttractorColorAlgorithm.Gradient_Velocity => new Vector2(v.magnitude, 0),
                    AttractorColorAlgorithm.Gradient_DistanceFromOrigin => new Vector2(p.magnitude * 0.1f, 0),
                    AttractorColorAlgorithm.Gradient_IterationIndex => new Vector2((float)i / Count, 0),
                    AttractorColorAlgorithm.Gradient_Curvature => new Vector2(curvature, 0),
                    AttractorColorAlgorithm.Gradient_OrbitalEnergy => new Vector2(0.5f * v.sqrMagnitude + 1f / (p.magnitude + 0.1f), 0),
                    AttractorColorAlgorithm.Texture_VelocityXY => new Vector2(v.x * 0.5f + 0.5f, v.y * 0.5f + 0.5f),
                    AttractorColorAlgorithm.Texture_VelocityXZ => new Vector2(v.x * 0.5f + 0.5f, v.z * 0.5f + 0.5f),
                    AttractorColorAlgorithm.Texture_PhaseSpaceMapping => new Vector2(p.x * 0.1f + 0.5f, v.x * 0.5f + 0.5f),
                    _ => new Vector2(MathF.Sqrt(p.x * p.x + p.z * p.z) * 0.1f, (MathF.Atan2(p.z, p.x) + MathF.PI) / (2 * MathF.PI)),
                };
                Near(expected.x, data[i].UV.x);
                Near(expected.y, data[i].UV.y);
            }
            // More than 1000 distinct uvs shows the uv changes along the path and is not a
            // constant.
            Assert.True(data.Select(d => d.UV).Distinct().Count() > Count / 2, "the uv follows the path");
        }

        [Fact]
        public void Clamped_uvs_stay_in_zero_one()
        {
            // Clamping is left at its setting here; p.x * 0.1 + 0.5 leaves [0, 1] once |p.x| > 5,
            // which the butterfly reaches.
            Run(new[] { "ColorAlgorithm=Texture_PhaseSpaceMapping" });

            var uvs = Provider.GetParticleData().Select(d => d.UV).ToList();
            Assert.All(uvs, uv => Assert.True(uv.x >= 0f && uv.x <= 1f && uv.y >= 0f && uv.y <= 1f, uv.ToString()));
            // At least one uv on the edge proves values were actually clamped, not merely in range
            // already.
            Assert.Contains(uvs, uv => uv.x == 0f || uv.x == 1f);
        }

        [Theory]
        [InlineData(false, 15f)]
        [InlineData(true, 28f)]
        public void A_change_on_the_provider_recalculates_unless_CalculateOnlyOnce(bool onlyOnce, float rhoOfTheParticles)
        {
            // rho is edited on the Lorenz provider after two frames; only a recalculation moves
            // the particles to rho 15.
            var output = Run(new[] { $"CalculateOnlyOnce={onlyOnce.ToString().ToLowerInvariant()}" }, "@2", ".LorenzPointCloudProvider", "rho=15");

            Assert.Equal(Lorenz(Count, 100, rhoOfTheParticles), Provider.GetParticlePositions());
            // The provider's change event carries one listener, the route by which that edit
            // reaches it.
            Assert.Contains("OnValuesChanged=UnityEvent listeners=1", output);
        }

        [Fact]
        public void TryGetPointPath_gives_the_ordered_path_and_fails_when_nothing_was_produced()
        {
            Run(Array.Empty<string>());

            // The path holds the same positions in order, with OrderIndex 0 to 1999, a fixed
            // radius of 0.025 and an open end.
            Assert.True(Provider.TryGetPointPath(out var path));
            Assert.Equal(Lorenz(Count, 100), path.Points.Select(p => p.Position).ToList());
            Assert.Equal(Enumerable.Range(0, Count), path.Points.Select(p => p.OrderIndex));
            Assert.All(path.Points, p => Assert.Equal(0.025f, p.Radius));
            Assert.False(path.Closed);

            // no VFX: a run of zero particles is "calculated" with nothing, and CalculateOnlyOnce keeps it empty
            Host.Run("+Attr", "LorenzPointCloudProvider", "StrangeAttractorProvider", "_numParticles=0", "AttractorProvider=#Attr", "@1");
            // With zero particles the call fails and leaves the out value null.
            Assert.False(Provider.TryGetPointPath(out var none));
            Assert.Null(none);
        }

        [Fact]
        public void Mapper_runs_the_traverser_along_the_attractor_from_start()
        {
            // At speed 10 the traverser should cover 10 units by the time of the check.
            var output = Run(Array.Empty<string>(), "AttractorPathTraverserMapper", "_attractorProvider=#Attr", "_logDataUpdates=true",
                             ".ParticlePathTraverser", "_speed=10", "@60");

            Assert.Contains("AttractorPathMapper: Started traversal with 2000 points.", output);
            var points = Lorenz(Count, 100);
            float length = Length(points);
            // Relative tolerance, since the path length is far above 1.
            Near(length, Traverser.TotalPathLength);
            Assert.Equal(Count, Traverser.TotalPoints);
            // one second at 10 units/s: the transform sits 10 units along the path
            Assert.True(Vector3.Distance(At(points, 10f), Traverser.transform.position) < 1e-3f, Traverser.transform.position.ToString());
            // Progress is the fraction of the total length covered.
            Near(10f / length, Traverser.CurrentProgress);
        }

        [Fact]
        public void ForceRecalculateAttractor_and_RefreshData_push_new_points_to_the_traverser()
        {
            var output = Run(new[] { "CalculateOnlyOnce=false" }, "AttractorPathTraverserMapper", "_attractorProvider=#Attr", "_logDataUpdates=true",
                             "@2", ":ForceRecalculateAttractor", ":RefreshData", ".StrangeAttractorProvider", "_numParticles=500");

            // Keeps only the mapper's log lines, with \r stripped so the comparison works on CRLF
            // output.
            var lines = output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith("AttractorPathMapper")).ToList();
            Assert.Equal(new[]
            {
                "AttractorPathMapper: Started traversal with 2000 points.",
                "AttractorPathMapper: Updated path with 2000 points.", // ForceRecalculateAttractor -> Calculate -> OnParticleDataCalculated
                "AttractorPathMapper: Updated path with 2000 points.", // RefreshData
                "AttractorPathMapper: Updated path with 500 points.",  // an inspector edit on the provider
            }, lines);
            Assert.Equal(500, Traverser.TotalPoints);
            Assert.True(Traverser.IsTraversing);

            // With auto-update off, the traverser keeps its points until RefreshData pulls the new ones.
            Run(new[] { "CalculateOnlyOnce=false" }, "AttractorPathTraverserMapper", "_attractorProvider=#Attr", "_autoUpdateOnDataChange=false",
                "@2", ".StrangeAttractorProvider", "_numParticles=500", "@1");
            // The provider now has 500 points, but the traverser still holds the first 2000.
            Assert.Equal(Count, Traverser.TotalPoints);
            Get<AttractorPathTraverserMapper>("Attr").RefreshData();
            Assert.Equal(500, Traverser.TotalPoints);
        }

        [Theory]
        // a new point count keeps the fraction already covered
        [InlineData("_numParticles=1000", 0)]
        // the same count (here after cropping) goes to the start of the point nearest the old position
        [InlineData("_skipInitialParticles=101", 100)]
        public void A_running_traverser_keeps_its_place_when_the_points_change(string edit, int startIndex)
        {
            // _startIndex makes traversal begin at that point, so the old path is measured from
            // there.
            Run(new[] { "CalculateOnlyOnce=false" }, "AttractorPathTraverserMapper", "_attractorProvider=#Attr",
                ".ParticlePathTraverser", "_speed=10", $"_startIndex={startIndex}", "@60", ".StrangeAttractorProvider", edit);

            // The old points from the start index on, along which the traverser moved 10 units
            // before the edit.
            var before = Lorenz(Count, 100).Skip(startIndex).ToList();
            var points = Provider.GetParticlePositions().Skip(startIndex).ToList();
            if (startIndex == 0)
            {
                // A new count keeps the covered fraction: 10 over the old path's length, not the
                // new one's.
                Assert.Equal(1000, Traverser.TotalPoints);
                Near(10f / Length(before), Traverser.CurrentProgress);
            }
            else
            {
                // Where the traverser stood on the old path just before the edit.
                Vector3 old = At(before, 10f);
                // Min orders the tuples by distance first and then by index, so a tie goes to the
                // lower index.
                int nearest = points.Select((p, i) => (d: Vector3.Distance(p, old), i)).Min().i;
                Assert.Equal(nearest, Traverser.CurrentSegment);
                Assert.Equal(points[nearest], Traverser.transform.position);
            }
        }

        [Fact]
        public void LorenzAttractor_from_code_integrates_the_butterfly_after_the_skipped_iterations()
        {
            // as ProceduralStructureExampleBootstrap calls it
            var attractor = new LorenzAttractor();
            attractor.Initialize();
            var points = new List<Vector4>();
            // 4000 points kept after 2000 discarded iterations.
            attractor.StrangeAttractors(4000, points, true, 2000);

            Assert.Equal(4000, points.Count);
            // Skipping is the same as dropping the first 2000 points of an unskipped run of 6000.
            Assert.Equal(Lorenz(6000, 0).Skip(2000), points.Select(p => new Vector3(p.x, p.y, p.z)));
            // The integration starts from (1, 1, 1).
            Assert.Equal(new Vector3(1, 1, 1), Lorenz(1, 0)[0]);
            for (int i = 1; i < points.Count; i++)
            {
                Vector4 p = points[i - 1];
                // One explicit Euler step of the Lorenz system with σ = 10, ρ = 28, β = 8/3 and dt
                // = 0.01; from (1, 1, 1) the step is (0, 0.26, -0.0167), giving (1, 1.26, 0.9833).
                var step = new Vector3(10f * (p.y - p.x), p.x * (28f - p.z) - p.y, p.x * p.y - 8f / 3f * p.z) * 0.01f;
                Assert.True(Vector3.Distance((Vector3)p + step, points[i]) < 1e-4f, $"step {i}");
            }
            // both wings, within the attractor's box
            Assert.Contains(points, p => p.x > 5f);
            Assert.Contains(points, p => p.x < -5f);
            // The bounds are a box around both wings; z stays positive throughout.
            Assert.All(points, p => Assert.True(Math.Abs(p.x) < 25f && Math.Abs(p.y) < 30f && p.z > 0f && p.z < 55f, p.ToString()));
        }
    }
}

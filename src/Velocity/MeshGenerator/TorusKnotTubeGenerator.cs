/*
 * Builds a tube swept along a torus-knot curve. At each of PathSegments+1 stations, BuildData
 * takes the centre from KnotPoint, estimates the tangent, builds a side and normal frame, rotates
 * it by a whole number of twist turns, and places a ring of TubeSegments+1 vertices with outward
 * normals and UVs. The rings are joined into quads. The last ring is then overwritten with the
 * first so the closing seam matches exactly.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class TorusKnotTubeSettings
    {
        public int P = 2;
        public int Q = 3;
        public float MajorRadius = 1f;
        public float TubeRadius = .12f;
        public float TwistTurns = 0f;
        public int PathSegments = 240;
        public int TubeSegments = 16;
    }

    public sealed class TorusKnotTubeGenerator : GeometricMeshGenerator<TorusKnotTubeSettings>
    {
        public override string DisplayName => "Torus Knot Tube";
        public override string DefaultFileName => "TorusKnotTube.fbx";

        protected override void Validate(TorusKnotTubeSettings knot)
        {
            if (knot.MajorRadius <= 0f)
                throw new InvalidOperationException("Major Radius must be greater than zero.");

            if (knot.TubeRadius <= 0f)
                throw new InvalidOperationException("Tube Radius must be greater than zero.");

            MeshBuildUtility.ValidateSegments(knot.PathSegments, 24, "Path Segments");
            MeshBuildUtility.ValidateSegments(knot.TubeSegments, 3, "Tube Segments");
        }

        protected override MeshData BuildData(TorusKnotTubeSettings knot, MeshGeneratorOptions options)
        {
            Validate(knot);

            MeshData data = new MeshData();
            int pathVertexCount = knot.PathSegments + 1;
            int tubeVertexCount = knot.TubeSegments + 1;
            // Twist is rounded to whole turns so the frame at the end of the path lines up with
            // the start. For example, 1.4 becomes 1 and 1.6 becomes 2.
            float integerTwistTurns = Mathf.Round(knot.TwistTurns);

            for (int path = 0; path < pathVertexCount; path++)
            {
                float pathAmount = (float)path / knot.PathSegments;
                float theta = pathAmount * Mathf.PI * 2f;

                Vector3 center = KnotPoint(theta, knot.P, knot.Q, knot.MajorRadius);
                // The tangent is a central difference over ±.01 of the curve parameter, which is
                // why the curve is evaluated three times per station.
                Vector3 next = KnotPoint(theta + .01f, knot.P, knot.Q, knot.MajorRadius);
                Vector3 prev = KnotPoint(theta - .01f, knot.P, knot.Q, knot.MajorRadius);

                Vector3 tangent = (next - prev).normalized;
                // The side vector is horizontal and perpendicular to the tangent. When the tangent
                // is near vertical the cross product with up collapses, so X is used instead.
                Vector3 side = Vector3.Cross(Vector3.up, tangent);
                if (side.sqrMagnitude < .0001f)
                    side = Vector3.Cross(Vector3.right, tangent);

                side.Normalize();
                Vector3 normal = Vector3.Cross(tangent, side).normalized;

                float twistAngle = integerTwistTurns * pathAmount * Mathf.PI * 2f;
                Vector3 twistedSide = side * Mathf.Cos(twistAngle) + normal * Mathf.Sin(twistAngle);
                Vector3 twistedNormal = -side * Mathf.Sin(twistAngle) + normal * Mathf.Cos(twistAngle);

                for (int tube = 0; tube < tubeVertexCount; tube++)
                {
                    float tubeAmount = (float)tube / knot.TubeSegments;
                    float phi = tubeAmount * Mathf.PI * 2f;
                    Vector3 offset = twistedSide * Mathf.Cos(phi) + twistedNormal * Mathf.Sin(phi);

                    data.Vertices.Add(MeshGeneratorMath.ScalePoint(center + offset * knot.TubeRadius, options.Scale));
                    // The unit offset doubles as the normal, because each ring is a circle around
                    // the centre.
                    data.Normals.Add(MeshGeneratorMath.ScaleNormal(offset, options.Scale));
                    data.Uvs.Add(new Vector2(pathAmount, tubeAmount));
                }
            }

            for (int path = 0; path < knot.PathSegments; path++)
            {
                for (int tube = 0; tube < knot.TubeSegments; tube++)
                {
                    int a = path * tubeVertexCount + tube;
                    int b = (path + 1) * tubeVertexCount + tube;
                    int c = (path + 1) * tubeVertexCount + tube + 1;
                    int d = path * tubeVertexCount + tube + 1;
                    data.AddQuad(a, b, c, d);
                }
            }

            // The last station at theta = 2π recomputes the curve and frame and can differ
            // slightly from station 0 through float rounding. Copying positions and normals makes
            // them identical, while the UVs keep u = 1.
            int trimStart = knot.PathSegments * tubeVertexCount;
            for (int tube = 0; tube < tubeVertexCount; tube++)
            {
                data.Vertices[trimStart + tube] = data.Vertices[tube];
                data.Normals[trimStart + tube] = data.Normals[tube];
            }

            return data;
        }

        private static Vector3 KnotPoint(float t, int p, int q, float majorRadius)
        {
            // The centre circles the Y axis p times while going around a circle of radius
            // .38*majorRadius q times. Its distance from the Y axis therefore stays between .62
            // and 1.38 of majorRadius.
            float outer = majorRadius + Mathf.Cos(q * t) * .38f * majorRadius;
            return new Vector3(
                outer * Mathf.Cos(p * t),
                Mathf.Sin(q * t) * .38f * majorRadius,
                outer * Mathf.Sin(p * t));
        }
    }
}

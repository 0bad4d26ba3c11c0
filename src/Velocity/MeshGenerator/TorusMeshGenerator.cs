/*
 * Builds torus meshes from TorusSettings: a plain ring, an elliptical tube, a twisted tube, or an
 * open arc with optional end caps. BuildData reduces the variant to plain values (Y tube radius,
 * arc angle, twist, and whether to cap) and passes them to BuildSmoothTorus. BuildSmoothTorus lays
 * out rings of tube vertices with analytic normals and joins them with quads. AddCap then appends
 * a flat fan at each open end.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    public sealed class TorusMeshGenerator : GeometricMeshGenerator<TorusSettings>
    {
        public override string DisplayName => "Torus";
        public override string DefaultFileName => "Torus.fbx";

        protected override void Validate(TorusSettings torus)
        {
            if (torus.MajorRadius <= 0f)
                throw new InvalidOperationException("Major Radius must be greater than zero.");

            if (torus.MinorRadius <= 0f)
                throw new InvalidOperationException("Tube Radius X must be greater than zero.");

            // Tube Radius Y is read only by the EllipticalTube variant, so only that variant
            // checks it.
            if (torus.Variant == TorusVariant.EllipticalTube && torus.TubeRadiusY <= 0f)
                throw new InvalidOperationException("Tube Radius Y must be greater than zero.");

            MeshBuildUtility.ValidateSegments(torus.MajorSegments, 3, "Major Segments");
            MeshBuildUtility.ValidateSegments(torus.MinorSegments, 3, "Tube Segments");
        }

        protected override MeshData BuildData(TorusSettings torus, MeshGeneratorOptions options)
        {
            Validate(torus);

            // Each variant turns on only its own feature: non-elliptical tubes reuse MinorRadius
            // for Y, non-arc variants sweep 360 degrees, and only TwistedTube twists.
            float tubeRadiusY = torus.Variant == TorusVariant.EllipticalTube ? torus.TubeRadiusY : torus.MinorRadius;
            float arc = torus.Variant == TorusVariant.OpenArc ? torus.ArcDegrees : 360f;
            float twist = torus.Variant == TorusVariant.TwistedTube ? torus.TwistTurns : 0f;
            // An arc of 359.999 degrees or more counts as closed, so no caps are added to a ring
            // that meets itself.
            bool closed = arc >= 359.999f;

            return BuildSmoothTorus(
                torus.MajorRadius,
                torus.MinorRadius,
                tubeRadiusY,
                torus.MajorSegments,
                torus.MinorSegments,
                arc,
                twist,
                torus.Variant == TorusVariant.OpenArc && torus.CapOpenEnds && !closed,
                options.Scale);
        }

        private static MeshData BuildSmoothTorus(
            float majorRadius,
            float tubeRadiusX,
            float tubeRadiusY,
            int majorSegments,
            int minorSegments,
            float arcDegrees,
            float twistTurns,
            bool capOpenEnds,
            Vector3 scale)
        {
            MeshData data = new MeshData();
            // Each ring and each tube circle gets one extra vertex so the UVs can reach 1 at the
            // seams. A vertex's index is ring * tubeVertexCount + tube.
            int ringVertexCount = majorSegments + 1;
            int tubeVertexCount = minorSegments + 1;
            float arcRadians = arcDegrees * Mathf.Deg2Rad;

            for (int ring = 0; ring < ringVertexCount; ring++)
            {
                float ringAmount = (float)ring / majorSegments;
                float theta = ringAmount * arcRadians;
                Vector3 outward = new Vector3(Mathf.Cos(theta), 0f, Mathf.Sin(theta));
                Vector3 localUp = Vector3.up;
                float twistAngle = twistTurns * ringAmount * Mathf.PI * 2f;
                // The cross-section frame (the radial direction and Y) is rotated as a pair by
                // twistAngle. A twist of 1 turns the section one full circle between the first
                // ring and the last.
                Vector3 twistedOutward = outward * Mathf.Cos(twistAngle) + localUp * Mathf.Sin(twistAngle);
                Vector3 twistedUp = -outward * Mathf.Sin(twistAngle) + localUp * Mathf.Cos(twistAngle);

                for (int tube = 0; tube < tubeVertexCount; tube++)
                {
                    float tubeAmount = (float)tube / minorSegments;
                    float phi = tubeAmount * Mathf.PI * 2f;

                    Vector3 tubeOffset = twistedOutward * (Mathf.Cos(phi) * tubeRadiusX)
                        + twistedUp * (Mathf.Sin(phi) * tubeRadiusY);

                    // Dividing by the radii instead of multiplying gives the ellipse's outward
                    // normal direction. With radii .3 and .15 at 45 degrees, the offset is (.21,
                    // .11) but the normal is (2.36, 4.71), tilted toward the flatter side.
                    Vector3 normal = twistedOutward * (Mathf.Cos(phi) / tubeRadiusX)
                        + twistedUp * (Mathf.Sin(phi) / tubeRadiusY);

                    data.Vertices.Add(MeshGeneratorMath.ScalePoint(outward * majorRadius + tubeOffset, scale));
                    data.Normals.Add(MeshGeneratorMath.ScaleNormal(normal, scale));
                    data.Uvs.Add(new Vector2(ringAmount, tubeAmount));
                }
            }

            for (int ring = 0; ring < majorSegments; ring++)
            {
                for (int tube = 0; tube < minorSegments; tube++)
                {
                    int a = ring * tubeVertexCount + tube;
                    int b = (ring + 1) * tubeVertexCount + tube;
                    int c = (ring + 1) * tubeVertexCount + tube + 1;
                    int d = ring * tubeVertexCount + tube + 1;
                    data.AddQuad(a, b, c, d);
                }
            }

            if (capOpenEnds)
            {
                AddCap(data, 0, tubeVertexCount, false);
                // The start cap uses ring 0, and the end cap uses the last ring, which starts at
                // majorSegments * tubeVertexCount.
                AddCap(data, majorSegments * tubeVertexCount, tubeVertexCount, true);
            }

            return data;
        }

        private static void AddCap(MeshData data, int ringStartIndex, int tubeVertexCount, bool endCap)
        {
            Vector3 center = Vector3.zero;
            // The centre averages only tubeVertexCount - 1 rim vertices, leaving out the seam
            // vertex that repeats the first. With 3 tube segments, 3 points are averaged.
            for (int i = 0; i < tubeVertexCount - 1; i++)
                center += data.Vertices[ringStartIndex + i];

            center /= tubeVertexCount - 1;

            int centerIndex = data.Vertices.Count;
            // The rim positions are already export-scaled, so the centre and the rim copies need
            // no further ScalePoint.
            data.Vertices.Add(center);
            // The cap's face normal, turned as the fan's winding turns it: away from the tube.
            Vector3 face = Vector3.Cross(data.Vertices[ringStartIndex] - center, data.Vertices[ringStartIndex + 1] - center);
            Vector3 capNormal = (endCap ? face : -face).normalized;
            data.Normals.Add(capNormal);
            data.Uvs.Add(new Vector2(.5f, .5f));

            // The rim is added again with the cap's normal, so the cap shades flat while the tube
            // keeps its own normals on the ring.
            for (int i = 0; i < tubeVertexCount; i++)
            {
                data.Vertices.Add(data.Vertices[ringStartIndex + i]);
                data.Normals.Add(capNormal);
                data.Uvs.Add(data.Uvs[ringStartIndex + i]);
            }

            int rimStartIndex = centerIndex + 1;
            for (int tube = 0; tube < tubeVertexCount - 1; tube++)
            {
                // Both rims run in the same direction around the tube, so the fan order is swapped
                // between the start cap and the end cap.
                if (endCap)
                    data.AddTriangle(centerIndex, rimStartIndex + tube, rimStartIndex + tube + 1);
                else
                    data.AddTriangle(centerIndex, rimStartIndex + tube + 1, rimStartIndex + tube);
            }
        }
    }
}

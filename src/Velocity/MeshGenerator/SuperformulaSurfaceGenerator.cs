/*
 * Builds a closed surface by combining two superformula radii, one over longitude and one over
 * latitude, in spherical form. BuildData validates Radius and the segment counts, then passes a
 * (u, v) to position function to MeshBuildUtility.BuildParametricSurface.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class SuperformulaSurfaceSettings
    {
        /// <summary>
        /// M1 and the N1x values feed the longitude radius r1; M2 and the N2x values feed the
        /// latitude radius r2.
        /// </summary>
        public float M1 = 7f;
        public float N11 = .35f;
        public float N12 = 1.7f;
        public float N13 = 1.7f;
        public float M2 = 3f;
        public float N21 = .2f;
        public float N22 = 1.7f;
        public float N23 = 1.7f;
        public int LongitudeSegments = 160;
        public int LatitudeSegments = 80;
        public float Radius = 1f;
    }

    public sealed class SuperformulaSurfaceGenerator : GeometricMeshGenerator<SuperformulaSurfaceSettings>
    {
        public override string DisplayName => "Superformula Surface";
        public override string DefaultFileName => "SuperformulaSurface.fbx";

        protected override void Validate(SuperformulaSurfaceSettings shape)
        {
            if (shape.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            MeshBuildUtility.ValidateSegments(shape.LongitudeSegments, 8, "Longitude Segments");
            MeshBuildUtility.ValidateSegments(shape.LatitudeSegments, 4, "Latitude Segments");
        }

        protected override MeshData BuildData(SuperformulaSurfaceSettings shape, MeshGeneratorOptions options)
        {
            Validate(shape);

            return MeshBuildUtility.BuildParametricSurface(shape.LongitudeSegments, shape.LatitudeSegments,
                (u, v) =>
                {
                    // u maps to longitude -π..π and v to latitude -π/2..π/2, which is the angle
                    // range over which r2 is evaluated.
                    float longitude = u * Mathf.PI * 2f - Mathf.PI;
                    float latitude = v * Mathf.PI - Mathf.PI * .5f;
                    float r1 = MeshGeneratorMath.SuperformulaRadius(longitude, shape.M1, shape.N11, shape.N12, shape.N13, 1f, 1f);
                    float r2 = MeshGeneratorMath.SuperformulaRadius(latitude, shape.M2, shape.N21, shape.N22, shape.N23, 1f, 1f);
                    // r1 shapes the horizontal cross-section and r2 the vertical profile: x and z
                    // use both radii while y uses only r2. Radius scales the whole point before
                    // the export scale is applied.
                    Vector3 p = new Vector3(
                        r1 * Mathf.Cos(longitude) * r2 * Mathf.Cos(latitude),
                        r2 * Mathf.Sin(latitude),
                        r1 * Mathf.Sin(longitude) * r2 * Mathf.Cos(latitude)) * shape.Radius;
                    return MeshGeneratorMath.ScalePoint(p, options.Scale);
                });
        }
    }
}

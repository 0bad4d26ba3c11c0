/*
 * Builds a coiled seashell from a parametric surface: u runs along the tube over Turns revolutions
 * and v around its cross-section. Validate rejects bad settings before any point is sampled, and
 * each point is scaled by options.Scale.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class SeashellSettings
    {
        public float Radius = 1f;
        public float Height = 1.6f;
        public float Turns = 3f;
        public float ScalePerTurn = .45f;
        public float TubeRadius = .5f;
        public int LengthSegments = 192;
        public int TubeSegments = 32;
    }

    /// <summary>
    /// A tube coiled in a rising logarithmic spiral: each turn shrinks the coil and the tube by
    /// ScalePerTurn and climbs toward Height, from the open mouth at the bottom to the apex.
    /// </summary>
    public sealed class SeashellGenerator : GeometricMeshGenerator<SeashellSettings>
    {
        public override string DisplayName => "Seashell";
        public override string DefaultFileName => "Seashell.fbx";

        protected override void Validate(SeashellSettings shell)
        {
            if (shell.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            if (shell.Turns <= 0f)
                throw new InvalidOperationException("Turns must be greater than zero.");

            // Values above 1 are accepted and make each turn larger than the last.
            if (shell.ScalePerTurn <= 0f)
                throw new InvalidOperationException("Scale Per Turn must be greater than zero.");

            if (shell.TubeRadius <= 0f)
                throw new InvalidOperationException("Tube Radius must be greater than zero.");

            MeshBuildUtility.ValidateSegments(shell.LengthSegments, 8, "Length Segments");
            MeshBuildUtility.ValidateSegments(shell.TubeSegments, 3, "Tube Segments");
        }

        protected override MeshData BuildData(SeashellSettings shell, MeshGeneratorOptions options)
        {
            Validate(shell);

            return MeshBuildUtility.BuildParametricSurface(shell.LengthSegments, shell.TubeSegments,
                (u, v) =>
                {
                    // theta winds Turns full revolutions as u goes from 0 to 1, while phi circles
                    // the tube once for each step of u.
                    float theta = u * shell.Turns * Mathf.PI * 2f;
                    float phi = v * Mathf.PI * 2f;
                    // With ScalePerTurn 0.45 the third turn is 0.45^2 ≈ 0.2 the size of the first.
                    float size = Mathf.Pow(shell.ScalePerTurn, u * shell.Turns);
                    Vector3 outward = new Vector3(Mathf.Cos(theta), 0f, Mathf.Sin(theta));
                    // size falls from 1 at the mouth to ScalePerTurn^Turns at the apex, so the
                    // coil narrows while its height rises as Height * (1 - size); with the
                    // defaults the apex size is 0.45^3 ≈ 0.091, giving a height of about 1.6 *
                    // 0.909 ≈ 1.45.
                    Vector3 center = outward * (shell.Radius * size) + Vector3.up * (shell.Height * (1f - size));
                    // The cross-section lies in the plane of outward and up, and its radius is
                    // TubeRadius times the local coil radius, so the tube and the coil shrink
                    // together.
                    Vector3 offset = (outward * Mathf.Cos(phi) + Vector3.up * Mathf.Sin(phi)) * (shell.TubeRadius * shell.Radius * size);
                    return MeshGeneratorMath.ScalePoint(center + offset, options.Scale);
                });
        }
    }
}

using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class KleinBottleSettings
    {
        public float Radius = 1f;
        public int LengthSegments = 128;
        public int TubeSegments = 48;
    }

    /// <summary>
    /// The classic bottle-shaped Klein bottle: a tube whose narrow neck bends back and passes
    /// through the body's side to join the base from inside. One-sided, so no face is outside.
    /// </summary>
    public sealed class KleinBottleGenerator : GeometricMeshGenerator<KleinBottleSettings>
    {
        public override string DisplayName => "Klein Bottle";
        public override string DefaultFileName => "KleinBottle.fbx";

        protected override void Validate(KleinBottleSettings bottle)
        {
            if (bottle.Radius <= 0f)
                throw new InvalidOperationException("Radius must be greater than zero.");

            MeshBuildUtility.ValidateSegments(bottle.LengthSegments, 8, "Length Segments");
            MeshBuildUtility.ValidateSegments(bottle.TubeSegments, 3, "Tube Segments");
        }

        protected override MeshData BuildData(KleinBottleSettings bottle, MeshGeneratorOptions options)
        {
            Validate(bottle);

            return MeshBuildUtility.BuildParametricSurface(bottle.LengthSegments, bottle.TubeSegments,
                (u, v) =>
                {
                    float along = u * Mathf.PI * 2f;
                    // Around runs backward so the body's faces point out of it.
                    float around = -v * Mathf.PI * 2f;
                    // The tube radius runs from 2 at the neck (along = 0) to 6 at the base (along = π).
                    float tube = 4f * (1f - Mathf.Cos(along) * .5f);
                    float x = 6f * Mathf.Cos(along) * (1f + Mathf.Sin(along));
                    float y = 16f * Mathf.Sin(along);
                    // The first half is the body around a curved spine; the second half is the
                    // neck, whose circles stay upright while the spine turns back into the body.
                    if (along < Mathf.PI)
                    {
                        x += tube * Mathf.Cos(along) * Mathf.Cos(around);
                        y += tube * Mathf.Sin(along) * Mathf.Cos(around);
                    }
                    else
                    {
                        x += tube * Mathf.Cos(around + Mathf.PI);
                    }

                    // The raw shape spans about -13..10 by -16..20; this centres it and fits it to
                    // about Radius.
                    Vector3 p = new Vector3(x + 1.67f, y - 2.05f, tube * Mathf.Sin(around)) * (bottle.Radius / 18f);
                    return MeshGeneratorMath.ScalePoint(p, options.Scale);
                });
        }
    }
}

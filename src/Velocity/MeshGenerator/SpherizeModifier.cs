/*
 * Pulls each vertex toward the sphere of Radius around Center, along its own direction from
 * Center, by the fraction Amount.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class SpherizeSettings
    {
        public Vector3 Center = Vector3.zero;
        public float Radius = 1f;
        public float Amount = 0.5f;
    }

    public sealed class SpherizeModifier : MeshModifier<SpherizeSettings>
    {
        public override string DisplayName => "Spherize";

        protected override void Validate(SpherizeSettings settings)
        {
            if (settings.Radius <= 0) throw new InvalidOperationException("Radius must be greater than zero.");
        }

        protected override void Apply(MeshData data, SpherizeSettings settings)
        {
            // E.g. Radius 1, Amount 0.5, vertex at (2,0,0) from Center: the target is (1,0,0) and
            // the result (1.5,0,0); Amount 0 leaves the mesh as it is and 1 puts it on the sphere.
            float amount = Mathf.Clamp01(settings.Amount);
            for (int i = 0; i < data.Vertices.Count; i++)
            {
                Vector3 local = data.Vertices[i] - settings.Center;
                // A vertex at the center has no direction and stays where it is.
                if (local.sqrMagnitude < 0.000001f) continue;
                Vector3 target = settings.Center + local.normalized * settings.Radius;
                data.Vertices[i] = Vector3.Lerp(data.Vertices[i], target, amount);
            }
        }
    }
}

/*
 * Scales each vertex's distance from a line through Origin along Axis by a factor that runs from
 * StartScale to EndScale over Distance along that axis, then rebuilds the normals.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class TaperSettings
    {
        public MeshAxis Axis = MeshAxis.Y;
        public Vector3 Origin = Vector3.zero;
        public float Distance = 2f;
        public float StartScale = 1f;
        public float EndScale = 0.25f;
        public bool Invert;
    }

    public sealed class TaperModifier : MeshModifier<TaperSettings>
    {
        public override string DisplayName => "Taper";

        protected override void Validate(TaperSettings settings)
        {
            if (settings.Distance <= 0) throw new InvalidOperationException("Distance must be greater than zero.");
        }

        protected override void Apply(MeshData data, TaperSettings settings)
        {
            Vector3 axis = ModifierMath.Axis(settings.Axis);
            for (int i = 0; i < data.Vertices.Count; i++)
            {
                Vector3 local = data.Vertices[i] - settings.Origin;
                float axisPos = Vector3.Dot(local, axis);
                // Positions behind Origin clamp to StartScale and those past Distance to EndScale;
                // Invert swaps the two ends.
                float t = Mathf.Clamp01(axisPos / settings.Distance);
                if (settings.Invert) t = 1f - t;
                float scale = Mathf.Lerp(settings.StartScale, settings.EndScale, t);
                Vector3 axial = axis * axisPos;
                Vector3 radial = local - axial;
                // E.g. Y axis, Distance 2, scales 1 to 0.25: a vertex at (1,1,0) gets t 0.5 and
                // scale 0.625 and lands at (0.625,1,0); the part along the axis never changes.
                data.Vertices[i] = settings.Origin + axial + radial * scale;
            }

            // The tapered surface's normals, from its faces.
            MeshBuildUtility.ComputeNormals(data);
        }
    }
}

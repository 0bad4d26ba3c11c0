/*
 * Bends a mesh into an arc: positions along Axis become angles around a circle, so a stretch of
 * Distance along Axis from Origin curls through Degrees within the plane of Axis and
 * BendDirection.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class BendSettings
    {
        public MeshAxis BendDirection = MeshAxis.X;
        public MeshAxis Axis = MeshAxis.Y;
        public Vector3 Origin = Vector3.zero;
        public float Degrees = 120f;
        public float Distance = 2f;
    }

    public sealed class BendModifier : MeshModifier<BendSettings>
    {
        public override string DisplayName => "Bend";

        protected override void Validate(BendSettings settings)
        {
            if (settings.Distance <= 0) throw new InvalidOperationException("Distance must be greater than zero.");
            // Equal axes would give a zero cross product and no bend plane.
            if (settings.Axis == settings.BendDirection) throw new InvalidOperationException("Axis and Bend Direction must be different.");
        }

        protected override void Apply(MeshData data, BendSettings settings)
        {
            Vector3 axis = ModifierMath.Axis(settings.Axis);
            Vector3 direction = ModifierMath.Axis(settings.BendDirection);
            // Because the two axes are distinct unit axes, side is the third axis; coordinates
            // along it pass through unchanged.
            Vector3 side = Vector3.Cross(axis, direction).normalized;
            float angle = settings.Degrees * Mathf.Deg2Rad;
            // A near-zero angle returns before the loop, since the radius Distance / angle would
            // blow up; vertices and normals stay as they were.
            if (Mathf.Abs(angle) < 0.0001f) return;
            // E.g. Degrees 120, Distance 2: angle about 2.094 rad, radius about 0.955.
            float radius = settings.Distance / angle;

            for (int i = 0; i < data.Vertices.Count; i++)
            {
                Vector3 local = data.Vertices[i] - settings.Origin;
                float axisPos = Vector3.Dot(local, axis);
                float directionPos = Vector3.Dot(local, direction);
                float sidePos = Vector3.Dot(local, side);
                // Theta is not clamped, so points past Distance keep turning beyond Degrees, and
                // points behind Origin turn the other way.
                float theta = axisPos / settings.Distance * angle;
                // At theta 0 this gives back the local position; the circle's center lies at minus
                // radius along direction, so positive Degrees curl toward negative BendDirection,
                // e.g. axisPos 2 with the numbers above lands near -1.43 along direction and 0.83
                // along axis.
                Vector3 bent = direction * ((radius + directionPos) * Mathf.Cos(theta) - radius)
                               + axis * ((radius + directionPos) * Mathf.Sin(theta))
                               + side * sidePos;
                // Normals turn with their vertex, by theta from direction toward axis.
                if (i < data.Normals.Count) data.Normals[i] = Quaternion.AngleAxis(-theta * Mathf.Rad2Deg, side) * data.Normals[i];
                data.Vertices[i] = settings.Origin + bent;
            }
        }
    }
}

/*
 * Twists mesh vertices about an axis through Origin, turning each by an angle that grows with its
 * distance from Origin; the settings hold the axis, full angle, reach and falloff.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class AxisTwistSettings
    {
        public Vector3 Axis = Vector3.up;
        public Vector3 Origin = Vector3.zero;
        public float Degrees = 180f;
        public float Distance = 2f;
        public float FalloffPower = 1f;
        public bool Invert;
    }

    public sealed class AxisTwistModifier : MeshModifier<AxisTwistSettings>
    {
        public override string DisplayName => "Axis Twist";

        protected override void Validate(AxisTwistSettings settings)
        {
            // A squared length below 0.000001 means an axis shorter than 0.001, too short to give
            // a direction.
            if (settings.Axis.sqrMagnitude < 0.000001f) throw new InvalidOperationException("Axis must not be zero.");
            if (settings.Distance <= 0) throw new InvalidOperationException("Distance must be greater than zero.");
            if (settings.FalloffPower <= 0) throw new InvalidOperationException("Falloff Power must be greater than zero.");
        }

        protected override void Apply(MeshData data, AxisTwistSettings settings)
        {
            Vector3 axis = settings.Axis.normalized;
            for (int i = 0; i < data.Vertices.Count; i++)
            {
                Vector3 local = data.Vertices[i] - settings.Origin;
                // The straight distance from Origin, not the distance along the axis, sets the
                // fraction; e.g. Degrees 180, Distance 2, power 1: a vertex 1 away turns 90°,
                // power 2 gives 45°, and anything 2 or more away turns the full 180°.
                float t = Mathf.Clamp01(local.magnitude / settings.Distance);
                if (settings.Invert) t = 1f - t;
                t = Mathf.Pow(t, settings.FalloffPower);
                Quaternion rotation = Quaternion.AngleAxis(settings.Degrees * t, axis);
                data.Vertices[i] = settings.Origin + rotation * local;
                // Normals turn by the same rotation; only indexes that the normal list has are
                // updated.
                if (i < data.Normals.Count) data.Normals[i] = rotation * data.Normals[i];
            }
        }
    }
}

/*
 * Ripples a mesh with a sine of each vertex's distance from a line through Origin along Axis,
 * moving it along its normal or straight away from that line.
 */
using System;
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [Serializable]
    public sealed class RadialWaveSettings
    {
        public MeshAxis Axis = MeshAxis.Y;
        public Vector3 Origin = Vector3.zero;
        public float Amplitude = 0.15f;
        public float Frequency = 6f;
        public float Phase = 0f;
        public bool AlongNormals = true;
    }

    public sealed class RadialWaveModifier : MeshModifier<RadialWaveSettings>
    {
        public override string DisplayName => "Radial Wave";

        protected override void Apply(MeshData data, RadialWaveSettings settings)
        {
            Vector3 axis = ModifierMath.Axis(settings.Axis);
            for (int i = 0; i < data.Vertices.Count; i++)
            {
                Vector3 local = data.Vertices[i] - settings.Origin;
                float axialDistance = Vector3.Dot(local, axis);
                Vector3 radial = local - axis * axialDistance;
                // E.g. Frequency 6, Phase 0, Amplitude 0.15: a vertex about 0.262 from the line
                // sits at the crest and moves 0.15.
                float value = Mathf.Sin(radial.magnitude * settings.Frequency + settings.Phase) * settings.Amplitude;
                // On the line itself the radial vector is zero, and its normalized form is zero
                // too, so without a normal such a vertex does not move.
                Vector3 displacement = settings.AlongNormals && i < data.Normals.Count ? data.Normals[i].normalized : radial.normalized;
                data.Vertices[i] += displacement * value;
            }
        }
    }
}

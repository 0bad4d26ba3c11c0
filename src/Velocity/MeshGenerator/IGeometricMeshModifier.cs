using System;

namespace Velocity.MeshGenerator
{
    /// <summary>
    /// A mesh effect that works on untyped settings, whose concrete type is given by SettingsType.
    /// </summary>
    public interface IGeometricMeshModifier
    {
        string DisplayName { get; }
        Type SettingsType { get; }

        object CreateSettings();
        void Validate(object settings);
        void Apply(MeshData data, object settings);
    }
}

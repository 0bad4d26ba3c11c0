/*
 * Pluggable mesh generator. It creates its own untyped settings object, described by SettingsType,
 * validates it, and builds mesh data from it with options.
 */
using System;
using Velocity.MeshGenerator;

namespace Velocity.MeshGenerator
{
    public interface IGeometricMeshGenerator
    {
        string DisplayName { get; }
        string DefaultFileName { get; }
        Type SettingsType { get; }

        object CreateSettings();
        void Validate(object settings);
        MeshData BuildData(object settings, MeshGeneratorOptions options);
    }
}

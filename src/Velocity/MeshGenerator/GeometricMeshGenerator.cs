using System;

namespace Velocity.MeshGenerator
{
    /// <summary>
    /// Typed base of a generator, the twin of MeshModifier: the untyped calls cast the settings to
    /// TSettings, so the caller must pass what CreateSettings made.
    /// </summary>
    public abstract class GeometricMeshGenerator<TSettings> : IGeometricMeshGenerator where TSettings : new()
    {
        public abstract string DisplayName { get; }
        public abstract string DefaultFileName { get; }

        public Type SettingsType => typeof(TSettings);

        public object CreateSettings()
        {
            return new TSettings();
        }

        public void Validate(object settings)
        {
            Validate((TSettings)settings);
        }

        public MeshData BuildData(object settings, MeshGeneratorOptions options)
        {
            return BuildData((TSettings)settings, options);
        }

        protected virtual void Validate(TSettings settings)
        {
        }

        protected abstract MeshData BuildData(TSettings settings, MeshGeneratorOptions options);
    }
}

/*
 * Lets modifiers with different settings types be held and called through one non-generic
 * interface. The object-typed members cast to TSettings and forward to the typed overloads, so
 * settings of another type make the cast throw. Apply does not call Validate, so callers that want
 * the checks must call Validate first.
 */
using System;

namespace Velocity.MeshGenerator
{
    public interface IGeometricMeshModifier
    {
        string DisplayName { get; }

        Type SettingsType { get; }

        object CreateSettings();

        void Validate(object settings);

        void Apply(MeshData data, object settings);
    }

    public abstract class MeshModifier<TSettings> : IGeometricMeshModifier where TSettings : new()
    {
        public abstract string DisplayName { get; }

        public Type SettingsType => typeof(TSettings);

        public object CreateSettings()
        {
            return new TSettings();
        }

        public void Validate(object settings)
        {
            Validate((TSettings)settings);
        }

        public void Apply(MeshData data, object settings)
        {
            Apply(data, (TSettings)settings);
        }

        protected virtual void Validate(TSettings settings)
        {
        }

        protected abstract void Apply(MeshData data, TSettings settings);
    }
}

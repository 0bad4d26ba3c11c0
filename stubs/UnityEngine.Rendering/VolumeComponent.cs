// Stand-in for Unity's VolumeComponent and VolumeComponentMenu (UnityEngine.Rendering): a profile's override, with its `active` flag and parameters.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// An override in a VolumeProfile. ToString lists its parameters (public fields deriving from
    /// VolumeParameter) with their values.
    /// </summary>
    [Serializable]
    public partial class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object parameter = field.GetValue(this);
                if (parameter != null && IsVolumeParameter(field.FieldType))
                    parts.Add(field.Name + "=" + parameter);
            }

            return GetType().Name + (active ? "" : " (inactive)") + " {" + string.Join(", ", parts) + "}";
        }

        private static bool IsVolumeParameter(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(VolumeParameter<>))
                    return true;
            }

            return false;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class VolumeComponentMenuAttribute : Attribute
    {
        public VolumeComponentMenuAttribute(string menu) { }
    }
}

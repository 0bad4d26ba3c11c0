// Stand-in for Unity's VolumeProfile (UnityEngine.Rendering): the asset holding a volume's overrides.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public partial class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>The first component of exactly type T, as Unity matches it.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent candidate in components)
            {
                if (candidate != null && candidate.GetType() == typeof(T))
                {
                    component = (T)candidate;
                    return true;
                }
            }

            component = null;
            return false;
        }

        public override string ToString() =>
            "VolumeProfile" + (string.IsNullOrEmpty(name) ? "" : " '" + name + "'") + " [" + string.Join("; ", components.ConvertAll(c => c == null ? "null" : c.ToString())) + "]";
    }
}

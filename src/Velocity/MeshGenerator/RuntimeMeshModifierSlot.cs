/*
 * Pairs an index into MeshGeneratorRegistry.Modifiers with a by-reference serialized settings
 * object whose type is kept matching the chosen modifier.
 */
using UnityEngine;

namespace Velocity.MeshGenerator
{
    [System.Serializable]
    public sealed class RuntimeMeshModifierSlot
    {
        public int ModifierIndex;
        [SerializeReference] public object Settings;
        public bool Enabled = true;

        public RuntimeMeshModifierSlot()
        {
        }

        public RuntimeMeshModifierSlot(int modifierIndex)
        {
            ModifierIndex = modifierIndex;
            EnsureSettings();
        }

        public IGeometricMeshModifier GetModifier()
        {
            var modifiers = MeshGeneratorRegistry.Modifiers;
            // Out-of-range indices clamp to the ends, e.g. with five modifiers -3 picks 0 and 9
            // picks 4.
            return modifiers[Mathf.Clamp(ModifierIndex, 0, modifiers.Length - 1)];
        }

        public void EnsureSettings()
        {
            var modifier = GetModifier();
            // Existing settings of the right type survive; after an index change they are
            // replaced.
            if (Settings == null || Settings.GetType() != modifier.SettingsType)
            {
                Settings = modifier.CreateSettings();
            }
        }
    }
}

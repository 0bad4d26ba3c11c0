// Stand-in for Unity's VisualEffectAsset (UnityEngine.VFX): a VFX graph is missing art, so this is a blank placeholder.
namespace UnityEngine.VFX
{
    public partial class VisualEffectAsset : Object
    {
        internal VisualEffectAsset()
        {
        }

        public override string ToString() => $"VisualEffectAsset '{name}' (placeholder)";
    }
}

// Stand-in for Unity's Volume (UnityEngine.Rendering): the scene component that applies a VolumeProfile (HDRP's per-frame part reads it).
namespace UnityEngine.Rendering
{
    public partial class Volume : MonoBehaviour
    {
        public VolumeProfile profile;

        public override string ToString() => $"{name} (Volume) profile={(profile == null ? "null" : profile.ToString())}";
    }
}

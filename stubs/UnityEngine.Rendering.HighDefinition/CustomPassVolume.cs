// Stand-in for HDRP's CustomPassVolume (UnityEngine.Rendering.HighDefinition): the scene component holding custom passes (HDRP's per-frame part runs them).
using System.Collections.Generic;

namespace UnityEngine.Rendering.HighDefinition
{
    public partial class CustomPassVolume : MonoBehaviour
    {
        [SerializeReference]
        public List<CustomPass> customPasses = new List<CustomPass>();

        public override string ToString() =>
            "customPasses=[" + string.Join("; ", customPasses.ConvertAll(p => p == null ? "null" : p.ToString())) + "]";
    }
}

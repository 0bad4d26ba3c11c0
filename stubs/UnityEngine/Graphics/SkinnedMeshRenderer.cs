// Stand-in for Unity's SkinnedMeshRenderer (UnityEngine): keeps the blend shape weights it is given.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class SkinnedMeshRenderer : Renderer
    {
        private readonly SortedDictionary<int, float> _blendShapeWeights = new SortedDictionary<int, float>();

        public void SetBlendShapeWeight(int index, float value) => _blendShapeWeights[index] = value;

        public override string ToString() =>
            $"{base.ToString()} blendShapeWeights={{{string.Join(", ", _blendShapeWeights.Select(p => $"{p.Key}={p.Value:0.###}"))}}}";
    }
}

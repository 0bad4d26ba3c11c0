// Stand-in for Unity's SkinnedMeshRenderer (UnityEngine): keeps the blend shape weights it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private List<float> m_BlendShapeWeights = new List<float>();

        /// <summary>
        /// Any non-negative index grows the list here; Unity bounds it by the mesh's blend shape
        /// count.
        /// </summary>
        public void SetBlendShapeWeight(int index, float value)
        {
            while (m_BlendShapeWeights.Count <= index)
                m_BlendShapeWeights.Add(0f);
            m_BlendShapeWeights[index] = value;
        }

        public override string ToString() =>
            $"{base.ToString()} blendShapeWeights=[{string.Join(", ", m_BlendShapeWeights.ConvertAll(w => w.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)))}]";
    }
}

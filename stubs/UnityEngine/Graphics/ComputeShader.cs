// Stand-in for Unity's ComputeShader (UnityEngine): the GPU is a stand-in; kernels get an index by name, values, bindings and dispatches are recorded.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class ComputeShader : Object
    {
        private readonly List<string> _kernels = new List<string>();
        private readonly SortedDictionary<string, object> _values = new SortedDictionary<string, object>(System.StringComparer.Ordinal);
        private readonly SortedDictionary<string, object> _bindings = new SortedDictionary<string, object>(System.StringComparer.Ordinal);
        private readonly List<string> _dispatches = new List<string>();

        internal ComputeShader()
        {
        }

        /// <summary>The compute shaders are missing art: the placeholder stands in for one that has every kernel asked for.</summary>
        public bool HasKernel(string name) => true;

        public int FindKernel(string kernelName)
        {
            // Any name gets an index here: an unseen one is appended and numbered in order of
            // first lookup, whereas Unity finds only kernels the compiled shader contains.
            int index = _kernels.IndexOf(kernelName);
            if (index < 0)
            {
                index = _kernels.Count;
                _kernels.Add(kernelName);
            }

            return index;
        }

        public void SetFloat(string name, float value) => _values[name] = value;
        public void SetInt(string name, int value) => _values[name] = value;
        public void SetInts(string name, params int[] values) => _values[name] = "(" + string.Join(", ", values) + ")";
        public void SetVector(string name, Vector4 value) => _values[name] = value;
        public void SetMatrix(string name, Matrix4x4 value) => _values[name] = value;

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => _bindings[$"{KernelName(kernelIndex)}.{name}"] = buffer;
        public void SetBuffer(int kernelIndex, string name, GraphicsBuffer buffer) => _bindings[$"{KernelName(kernelIndex)}.{name}"] = buffer;
        public void SetTexture(int kernelIndex, string name, Texture texture) => _bindings[$"{KernelName(kernelIndex)}.{name}"] = texture;

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) =>
            _dispatches.Add($"{KernelName(kernelIndex)}({threadGroupsX},{threadGroupsY},{threadGroupsZ})");

        /// <summary>
        /// An index FindKernel never returned still gets a name here instead of an error as in
        /// Unity.
        /// </summary>
        private string KernelName(int kernelIndex) =>
            kernelIndex >= 0 && kernelIndex < _kernels.Count ? _kernels[kernelIndex] : $"kernel{kernelIndex}";

        public override string ToString()
        {
            string values = Material.FormatValues(_values);
            string bindings = Material.FormatValues(_bindings);
            string recent = string.Join(" ", _dispatches.Skip(System.Math.Max(0, _dispatches.Count - 6)));
            return $"ComputeShader '{name}' values {{{values}}} bindings {{{bindings}}} dispatches={_dispatches.Count} [{recent}]";
        }
    }
}

// Stand-in for Unity's GraphicsBuffer (UnityEngine): a byte store of count x stride; SetData / GetData round-trip.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public sealed partial class GraphicsBuffer : IDisposable
    {
        private byte[] _data;

        public GraphicsBuffer(Target target, int count, int stride)
        {
            GpuBufferData.CheckSize(count, stride, "graphics buffer");
            this.target = target;
            this.count = count;
            this.stride = stride;
            _data = new byte[(long)count * stride];
        }

        public Target target { get; }

        public int count { get; }

        public int stride { get; }

        public bool IsValid() => _data != null;

        public void SetData<T>(T[] data) where T : struct =>
            GpuBufferData.Write(_data, stride, new ReadOnlySpan<T>(data), 0, "GraphicsBuffer");

        public void SetData<T>(List<T> data) where T : struct =>
            GpuBufferData.Write(_data, stride, CollectionsMarshal.AsSpan(data), 0, "GraphicsBuffer");

        public void GetData<T>(T[] data) where T : struct =>
            GpuBufferData.Read(_data, stride, new Span<T>(data), 0, "GraphicsBuffer");

        public void Release() => _data = null;

        public void Dispose() => Release();

        public override string ToString() =>
            IsValid() ? $"GraphicsBuffer {target} count={count} stride={stride} nonZero={GpuBufferData.NonZeroElements(_data, stride)}" : "GraphicsBuffer (released)";

        [Flags]
        public enum Target
        {
            /// <summary>
            /// This is the only target defined here; Unity's Target also has flags such as Vertex,
            /// Index and Raw.
            /// </summary>
            Structured = 16
        }
    }
}

// Stand-in for Unity's ComputeBuffer (UnityEngine): a byte store of count x stride; SetData / GetData round-trip, the append counter is kept.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public sealed partial class ComputeBuffer : IDisposable
    {
        /// <summary>
        /// The counter is changed only by SetCounterValue and read by CopyCount and ToString.
        /// </summary>
        private byte[] _data;
        private uint _counter;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default)
        {
        }

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            GpuBufferData.CheckSize(count, stride, "compute buffer");
            this.count = count;
            this.stride = stride;
            this.type = type;
            _data = new byte[(long)count * stride];
        }

        public int count { get; }

        public int stride { get; }

        internal ComputeBufferType type { get; }

        public bool IsValid() => _data != null;

        public void SetData<T>(T[] data) where T : struct =>
            GpuBufferData.Write(_data, stride, new ReadOnlySpan<T>(data), 0, "ComputeBuffer");

        public void SetData<T>(List<T> data) where T : struct =>
            GpuBufferData.Write(_data, stride, CollectionsMarshal.AsSpan(data), 0, "ComputeBuffer");

        public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
        {
            GpuBufferData.CheckRange(data.Count, managedBufferStartIndex, computeBufferStartIndex, count);
            GpuBufferData.Write(_data, stride, CollectionsMarshal.AsSpan(data).Slice(managedBufferStartIndex, count), computeBufferStartIndex, "ComputeBuffer");
        }

        public void GetData<T>(T[] data) where T : struct =>
            GpuBufferData.Read(_data, stride, new Span<T>(data), 0, "ComputeBuffer");

        public void GetData<T>(T[] data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
        {
            GpuBufferData.CheckRange(data.Length, managedBufferStartIndex, computeBufferStartIndex, count);
            GpuBufferData.Read(_data, stride, new Span<T>(data, managedBufferStartIndex, count), computeBufferStartIndex, "ComputeBuffer");
        }

        /// <summary>The hidden counter of an Append / Counter buffer (kernels would move it; the stand-in GPU does not).</summary>
        public void SetCounterValue(uint counterValue) => _counter = counterValue;

        /// <summary>Writes src's counter as a uint into dst at dstOffsetBytes.</summary>
        public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes) =>
            BitConverter.TryWriteBytes(new Span<byte>(dst._data, dstOffsetBytes, sizeof(uint)), src._counter);

        public void Release() => _data = null;

        public void Dispose() => Release();

        public override string ToString() =>
            IsValid() ? $"ComputeBuffer {type} count={count} stride={stride}{(type == ComputeBufferType.Append ? $" counter={_counter}" : "")} nonZero={GpuBufferData.NonZeroElements(_data, stride)}" : "ComputeBuffer (released)";
    }

    /// <summary>
    /// Unity's enum also has Counter, Constant and IndirectArguments, which are not defined here.
    /// </summary>
    public enum ComputeBufferType
    {
        Default = 0,
        Raw = 1,
        Append = 2,
        Structured = 16
    }

    /// <summary>The byte copying shared by ComputeBuffer and GraphicsBuffer.</summary>
    internal static class GpuBufferData
    {
        internal static void CheckSize(int count, int stride, string what)
        {
            if (count <= 0)
                throw new ArgumentException($"Attempting to create a zero length {what}", nameof(count));
            // Unity also rejects a stride above 2048, but this check has no upper limit.
            if (stride <= 0 || stride % 4 != 0)
                throw new ArgumentException($"{what} stride must be a positive multiple of 4 ({stride} given)", nameof(stride));
        }

        internal static void CheckRange(int managedLength, int managedStart, int bufferStart, int count)
        {
            if (managedStart < 0 || bufferStart < 0 || count < 0 || managedStart + count > managedLength)
                throw new ArgumentOutOfRangeException(nameof(count),
                    $"Bad indices/count arguments (managedBufferStartIndex:{managedStart} computeBufferStartIndex:{bufferStart} count:{count})");
        }

        /// <summary>How many elements hold any non-zero byte (what the host prints of the contents).</summary>
        internal static int NonZeroElements(byte[] data, int stride)
        {
            int nonZero = 0;
            for (int start = 0; start < data.Length; start += stride)
                if (Array.FindIndex(data, start, stride, b => b != 0) >= 0)
                    nonZero++;
            return nonZero;
        }

        internal static void Write<T>(byte[] target, int stride, ReadOnlySpan<T> source, int elementStart, string what) where T : struct
        {
            if (target == null)
                throw new InvalidOperationException($"{what} has been released");
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(source);
            long offset = (long)elementStart * stride;
            if (offset + bytes.Length > target.Length)
            {
                Debug.LogError($"{what}.SetData() : Accessing {bytes.Length} bytes at offset {offset} for {what} of size {target.Length} bytes is not possible.");
                return;
            }

            bytes.CopyTo(new Span<byte>(target, (int)offset, bytes.Length));
        }

        internal static void Read<T>(byte[] source, int stride, Span<T> target, int elementStart, string what) where T : struct
        {
            if (source == null)
                throw new InvalidOperationException($"{what} has been released");
            Span<byte> bytes = MemoryMarshal.AsBytes(target);
            long offset = (long)elementStart * stride;
            if (offset + bytes.Length > source.Length)
            {
                Debug.LogError($"{what}.GetData() : Accessing {bytes.Length} bytes at offset {offset} for {what} of size {source.Length} bytes is not possible.");
                return;
            }

            new ReadOnlySpan<byte>(source, (int)offset, bytes.Length).CopyTo(bytes);
        }
    }
}

// Stand-in for the Windows Runtime metadata (Windows.winmd): Windows.Foundation.TypedEventHandler, and the
// IBuffer of Windows.Storage.Streams with the AsBuffer/ToArray extensions of System.Runtime.WindowsRuntime.
// Only the members the callers use. Asynchronous WinRT operations are handed out as Tasks, which the callers await.
using System;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    /// <summary>
    /// A byte buffer.
    /// </summary>
    public interface IBuffer
    {
        uint Capacity { get; }

        uint Length { get; set; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        internal readonly byte[] Bytes;

        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
            Length = (uint)bytes.Length;
        }

        public uint Capacity
        {
            get { return (uint)Bytes.Length; }
        }

        /// <summary>
        /// Takes any value, unlike the framework buffer, which rejects a Length above Capacity.
        /// </summary>
        public uint Length { get; set; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        /// <summary>
        /// Wraps the array (no copy), as the framework does.
        /// </summary>
        public static IBuffer AsBuffer(this byte[] source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            return new ByteBuffer(source);
        }

        /// <summary>
        /// Copies the buffer's Length bytes into a new array.
        /// </summary>
        public static byte[] ToArray(this IBuffer source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            ByteBuffer buffer = source as ByteBuffer;
            if (buffer == null)
            {
                throw new ArgumentException("Unknown buffer type.", "source");
            }
            byte[] result = new byte[source.Length];
            Array.Copy(buffer.Bytes, result, result.Length);
            return result;
        }
    }
}

// Stand-in for System.Runtime.WindowsRuntime.dll (WindowsRuntimeBufferExtensions): a byte array seen
// as a Windows Runtime IBuffer and back.
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new ArrayBuffer(source);
        }

        /// <summary>
        /// Copies the first Length bytes of the buffer into a new array.
        /// </summary>
        public static byte[] ToArray(this IBuffer source)
        {
            ArrayBuffer buffer = source as ArrayBuffer;
            if (buffer == null)
            {
                throw new ArgumentException("The buffer was not made by AsBuffer.", "source");
            }
            byte[] result = new byte[buffer.Length];
            Array.Copy(buffer.Data, result, result.Length);
            return result;
        }

        private sealed class ArrayBuffer : IBuffer
        {
            private uint m_length;

            internal ArrayBuffer(byte[] data)
            {
                Data = data;
                m_length = (uint)data.Length;
            }

            internal byte[] Data { get; private set; }

            public uint Capacity
            {
                get { return (uint)Data.Length; }
            }

            public uint Length
            {
                get { return m_length; }
                set
                {
                    if (value > Capacity) throw new ArgumentOutOfRangeException("value");
                    m_length = value;
                }
            }
        }
    }
}

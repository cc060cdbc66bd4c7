using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Converts host values into device data.
    /// </summary>
    public interface IHostToDeviceConverter : IDisposable
    {
        /// <summary>
        /// Converts the value of the item into the memory stream.
        /// </summary>
        /// <param name="iconRS232Item">The item to convert.</param>
        /// <param name="memStream">The stream receiving the data.</param>
        void Convert(XTERS232ItemValue iconRS232Item, ref MemoryStream memStream);

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();
    }
}

using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Converts device data into host values.
    /// </summary>
    public interface IDeviceToHostConverter : IDisposable
    {
        /// <summary>
        /// Converts the message stream into the value of the data item.
        /// </summary>
        /// <param name="messageStream">The message stream.</param>
        /// <param name="dataItem">The data item receiving the value.</param>
        void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem);

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();
    }
}

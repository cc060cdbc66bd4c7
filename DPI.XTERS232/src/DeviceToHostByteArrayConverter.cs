using System.IO;
using SOLRELIO.Common;

namespace SOLRELIO.XTERS232
{
    /// <summary>XTERS232 device to host byte array converter. </summary>
    public class DeviceToHostByteArrayConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        
        /// <summary>Initializes a new instance of the <see cref="DeviceToHostByteArrayConverter"/> class.
        /// </summary>
        /// <param name="dataSource">Source for the data.</param>
        public DeviceToHostByteArrayConverter(IXTERS232DataSource dataSource) : base(dataSource)
        { }

        /// <summary>Converts the given value from device specific data type to host specific data type.</summary>
        /// <param name="memoryStream">Stream containing the message.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream memoryStream, ref XTERS232ItemValueResult dataItem)
        {
            // A null stream leaves Value null. Otherwise Value gets a copy of all written bytes,
            // whatever the stream position.
            dataItem.Value = memoryStream?.ToArray() ?? null;
        }
    }
}

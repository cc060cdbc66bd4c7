using System;

using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Data source that adds the HART device configuration, the address, the master role and
    /// lookup of converters by name.
    /// </summary>
    public interface IHartDataSource : IDataSource, IDisposable
    {
        IHartDeviceConfiguration HartConfiguration { get; }
        int Address { get; set; }
        HartMasterType MasterType { get; set; }
        /// <summary>
        /// Converters are looked up by name; the write frame builder passes the element's DataType
        /// as the name.
        /// </summary>
        IHostToDeviceConverter GetHostToDeviceConvertor(string name);
        IDeviceToHostConverter GetDeviceToHostConvertor(string name);
    }
}

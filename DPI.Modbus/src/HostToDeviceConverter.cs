namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Base of the host to device converters: the same data source, Initialize and Dispose as the
    /// device to host converters.
    /// </summary>
    public class HostToDeviceConverter : DeviceToHostConverter
    {
        /// <summary>
        /// Protected, so only subclasses create it; the data source goes to the shared base.
        /// </summary>
        protected HostToDeviceConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }
    }
}

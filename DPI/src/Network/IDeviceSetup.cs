/*
 * Receives a data source connector so a device can be set up.
 */
namespace SOLRELIO.Network
{
    public interface IDeviceSetup
    {
        void SetupDevice(IDataSourceConnector connector);
    }
}

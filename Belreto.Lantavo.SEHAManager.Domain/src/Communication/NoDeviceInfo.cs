/*
 * IDeviceInfo that carries no data: getInfo and DeviceName both return null, for callers that must
 * pass some device.
 */
namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    public class NoDeviceInfo : IDeviceInfo
    {
        public NoDeviceInfo()
        {
        }

        public object getInfo()
        {
            return null;
        }

        public string DeviceName { get { return null; } }
    }
}

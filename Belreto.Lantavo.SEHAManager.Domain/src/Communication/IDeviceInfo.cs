/*
 * A device known by name, with untyped details returned by getInfo.
 */
namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    public interface IDeviceInfo
    {
        string DeviceName{get;}
        object getInfo();
    }
}

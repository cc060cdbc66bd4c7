/*
 * Event sink object for _IDeviceStatusEvents that carries only a public connection cookie, which
 * stays zero until the code holding the sink sets it.
 */
namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class _IDeviceStatusEvents_SinkHelper : _IDeviceStatusEvents
    {
        public int m_dwCookie;

        internal _IDeviceStatusEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
        }
    }
}

/*
 * Routes a COM object's status events to managed code through a connection point. The constructor
 * keeps the container only as a weak reference. Init finds the connection point for the fixed
 * interface ID and starts an empty list of sink helpers. Dispose calls ReleaseConnectionPoint and
 * then suppresses finalization.
 */
namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections;
    using System.Runtime.InteropServices.ComTypes;

    [ClassInterface(ClassInterfaceType.None)]
    internal sealed partial class _IDeviceStatusEvents_EventProvider : _IDeviceStatusEvents_Event, IDisposable
    {
        private WeakReference m_wkConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            Guid tmpIID = new Guid(new byte[] { 0x1a, 0x42, 0x16, 0x39, 0x58, 0x7a, 0x8d, 0x42, 170, 220, 0xb3, 10, 0x36, 0x68, 0x83, 0xf9 });
            ((IConnectionPointContainer) this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            this.m_ConnectionPoint = (IConnectionPoint) tmpConnectionPoint;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public _IDeviceStatusEvents_EventProvider(object container)
        {
            // The cast throws if container does not implement IConnectionPointContainer.
            this.m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer) container, false);
        }

        public void Dispose()
        {
            this.ReleaseConnectionPoint();
            GC.SuppressFinalize(this);
        }
    }
}

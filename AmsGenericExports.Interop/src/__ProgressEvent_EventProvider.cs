/*
 * Lets managed code subscribe to a COM object's progress events through a connection point. Adding
 * a PercentComplete handler sets up the connection point on first use and advises a new sink
 * helper that carries the handler. Removing a handler unadvises that helper by its cookie and
 * drops the connection point when the last helper goes. Both accessors lock on the instance.
 */
namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections;
    using System.Runtime.InteropServices.ComTypes;

    [ClassInterface(ClassInterfaceType.None)]
    internal sealed partial class __ProgressEvent_EventProvider : __ProgressEvent_Event, IDisposable
    {
        private WeakReference m_wkConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// If the weakly held container has been collected, the cast gives null and
        /// FindConnectionPoint throws.
        /// </summary>
        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            Guid tmpIID = new Guid(new byte[] { 0x76, 0x61, 2, 0x62, 0x73, 0x61, 0x6a, 0x4e, 0xb3, 20, 0xfb, 0xec, 0, 0x9d, 0x57, 0x4c });
            ((IConnectionPointContainer) this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            this.m_ConnectionPoint = (IConnectionPoint) tmpConnectionPoint;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public event __ProgressEvent_PercentCompleteEventHandler PercentComplete
        {
            add
            {
                __ProgressEvent_SinkHelper sinkHelper;
                int cookie;
                lock (this)
                {
                    if (null == this.m_ConnectionPoint)
                    {
                        this.Init();
                    }
                    sinkHelper = new __ProgressEvent_SinkHelper();
                    cookie = 0;
                    // Advise runs before the helper is stored, so if it throws, no helper is added
                    // to the list.
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_PercentCompleteDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }

            remove
            {
                __ProgressEvent_SinkHelper helper2;
                lock (this)
                {
                    // The list is null before the first add and after the last remove, so a remove
                    // at those times does nothing.
                    if (null != this.m_aEventSinkHelpers)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int index = 0; index < count; index++)
                        {
                            helper2 = (__ProgressEvent_SinkHelper) this.m_aEventSinkHelpers[index];
                            if ((helper2.m_PercentCompleteDelegate != null) && helper2.m_PercentCompleteDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper2.m_dwCookie);
                                // count was read before RemoveAt, so count <= 1 means the list is
                                // now empty. Setting the fields to null makes the next add call
                                // Init again.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                // Only the first helper whose delegate equals value is removed, so
                                // a handler added twice needs two removes.
                                break;
                            }
                        }
                    }
                }
            }
        }

        public __ProgressEvent_EventProvider(object container)
        {
            this.m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer) container, false);
        }

        public void Dispose()
        {
            this.ReleaseConnectionPoint();
            GC.SuppressFinalize(this);
        }
    }
}

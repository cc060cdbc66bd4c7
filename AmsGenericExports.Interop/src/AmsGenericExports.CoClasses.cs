namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Coclass interface of VLServicesClass: carries the default interface's GUID, and
    /// "new VLServices()" creates a VLServicesClass.
    /// </summary>
    [ComImport, Guid("2A06E3A6-4261-4BA5-892E-07C493422BAA"), CoClass(typeof(VLServicesClass))]
    public interface VLServices : IVLServices
    {
    }

    /// <summary>
    /// Coclass interface of AMSSystemInfoClass. It carries the GUID of IAMSSystemInfo, so "new
    /// AMSSystemInfo()" creates an AMSSystemInfoClass.
    /// </summary>
    [ComImport, Guid("642808C9-78A1-40E0-B17D-E9F2EA504280"), CoClass(typeof(AMSSystemInfoClass))]
    public interface AMSSystemInfo : IAMSSystemInfo
    {
    }

    [ComImport, Guid("5E94B080-B60D-4130-B545-8661AE0BBCFC"), CoClass(typeof(AMSWirelessServicesClass))]
    public interface AMSWirelessServices : IAMSWirelessServices
    {
    }

    /// <summary>
    /// Also inheriting __ProgressEvent_Event lets PercentComplete handlers be attached through the
    /// coclass interface type itself.
    /// </summary>
    [ComImport, Guid("09BEE11A-85CD-4BF3-B785-E9BD6411E4E6"), CoClass(typeof(AuditTrailClass))]
    public interface AuditTrail : _AuditTrail, __ProgressEvent_Event
    {
    }

    [ComImport, Guid("85CF17A1-E6BF-11D6-916D-006097235FED"), CoClass(typeof(AuditTrail_2Class))]
    public interface AuditTrail_2 : IAuditTrail_2, __ProgressEvent_Event
    {
    }

    [ComImport, Guid("AEE03191-AFC8-48FF-BEC3-7AEF0EAC9C40"), CoClass(typeof(CalibrationClass))]
    public interface Calibration : _Calibration, __ProgressEvent_Event
    {
    }

    [ComImport, Guid("9195E57B-69F5-4DB8-A8DA-E85ACF38FE5D"), CoClass(typeof(DeviceParamsClass))]
    public interface DeviceParams : _DeviceParams, __ProgressEvent_Event
    {
    }

    /// <summary>
    /// _IDeviceStatusEvents_Event declares no events, so nothing can be attached through this
    /// interface.
    /// </summary>
    [ComImport, Guid("AF6D2A5F-8351-42F2-8D76-D93D543D9215"), CoClass(typeof(DeviceStatusClass))]
    public interface DeviceStatus : IDeviceStatus, _IDeviceStatusEvents_Event
    {
    }

    /// <summary>
    /// .NET view of the __ProgressEvent source interface; the event provider advises a sink on
    /// the COM object's connection point for each handler.
    /// </summary>
    [ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden), ComEventInterface(typeof(__ProgressEvent), typeof(__ProgressEvent_EventProvider))]
    public interface __ProgressEvent_Event
    {
        /// <summary>
        /// Each handler added advises its own sink on the connection point, and removing the
        /// handler unadvises that sink.
        /// </summary>
        event __ProgressEvent_PercentCompleteEventHandler PercentComplete;
    }

    /// <summary>
    /// Source interface of DeviceStatusClass; its IID is the one the event provider looks up.
    /// It declares no methods.
    /// </summary>
    [ComImport, Guid("3916421A-7A58-428D-AADC-B30A366883F9"), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IDeviceStatusEvents
    {
    }

    /// <summary>
    /// .NET view of the _IDeviceStatusEvents source interface; it has no events.
    /// </summary>
    [ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden), ComEventInterface(typeof(_IDeviceStatusEvents), typeof(_IDeviceStatusEvents_EventProvider))]
    public interface _IDeviceStatusEvents_Event
    {
    }

    internal sealed partial class __ProgressEvent_EventProvider
    {
        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization. It
        /// unadvises any sinks still attached.
        /// </summary>
        ~__ProgressEvent_EventProvider()
        {
            this.ReleaseConnectionPoint();
        }

        /// <summary>
        /// Unadvises every sink still attached and lets go of the connection point.
        /// </summary>
        private void ReleaseConnectionPoint()
        {
            // Takes the same lock as add and remove, so a release never runs while a handler is
            // being attached or detached.
            lock (this)
            {
                // Null before the first add and after the last remove. When remove emptied the
                // list it also set m_aEventSinkHelpers to null, so this check keeps the loop away
                // from that null list.
                if (this.m_ConnectionPoint != null)
                {
                    foreach (__ProgressEvent_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    // The list is cleared before the connection point is released, so no cookie
                    // outlives the point it was issued by.
                    this.m_aEventSinkHelpers.Clear();
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    // Set to null so a second call finds nothing to release.
                    this.m_ConnectionPoint = null;
                }
            }
        }
    }

    internal sealed partial class _IDeviceStatusEvents_EventProvider
    {
        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~_IDeviceStatusEvents_EventProvider()
        {
            this.ReleaseConnectionPoint();
        }

        /// <summary>
        /// Unadvises every sink still attached and lets go of the connection point.
        /// </summary>
        private void ReleaseConnectionPoint()
        {
            lock (this)
            {
                // Null means nothing was advised, or everything has already been released.
                if (this.m_ConnectionPoint != null)
                {
                    foreach (_IDeviceStatusEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    this.m_aEventSinkHelpers.Clear();
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                }
            }
        }
    }
}

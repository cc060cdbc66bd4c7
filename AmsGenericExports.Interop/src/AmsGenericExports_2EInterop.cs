/*
 * Managed declarations of COM coclasses and dual interfaces for fetching system information,
 * device locations, audit-trail history, calibration data, device parameters and device status
 * from a COM server. Each class is a ComImport stub whose Guid is the CLSID the runtime creates on
 * new. Its extern methods have no managed body, and the runtime forwards each call to the COM
 * object. Requests go in as BSTR strings, with dates and counts wrapped in VARIANTs, and most
 * results come back as a VARIANT. The longer-running classes also expose Abort and raise
 * PercentComplete through the __ProgressEvent source interface.
 */
namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// FCanCreate lets clients create this coclass with new. ClassInterfaceType.None means no class
    /// interface is produced, so members are reached only through the interfaces it implements,
    /// such as IAMSSystemInfo.
    /// </summary>
    [ComImport, Guid("A0C824EB-C599-4F3E-929B-FAF12DD5FECD"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None)]
    public class AMSSystemInfoClass : IAMSSystemInfo, AMSSystemInfo
    {
        /// <summary>
        /// DispId(1) must equal the id IAMSSystemInfo gives GetAMSSystemInfo, because late-bound
        /// callers reach the method by that number. Dest and the result both marshal as VARIANT,
        /// and sXMLRequest becomes an empty BSTR when omitted.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetAMSSystemInfo([In, MarshalAs(UnmanagedType.Struct)] object Dest, [In, MarshalAs(UnmanagedType.BStr)] string sXMLRequest = "");
    }

    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("AACE5B87-C747-4710-9774-EB2722F70097"), ClassInterface(ClassInterfaceType.None)]
    public class AMSWirelessServicesClass : IAMSWirelessServices, AMSWirelessServices
    {
        /// <summary>
        /// The output XML comes back through an out BSTR rather than a return value, so the method
        /// returns void. IAMSWirelessServices and IVLServices declare the same shape at the same
        /// DispId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void GetDeviceLocations([In, MarshalAs(UnmanagedType.BStr)] string strInputXML, [MarshalAs(UnmanagedType.BStr)] out string strOutputXML);
    }

    /// <summary>
    /// ComSourceInterfaces takes a null-separated list of event interface names that ends with a
    /// double null, so the trailing \0\0 must stay. Through this source the class raises
    /// PercentComplete while its operations run.
    /// </summary>
    [ComImport, ComSourceInterfaces("Velledex.AMS.Public.AmsGenericExports.Interop.__ProgressEvent\0\0"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), Guid("D64AC329-00D7-4946-BBB4-A094B14AE69E")]
    public class AuditTrailClass : _AuditTrail, AuditTrail, __ProgressEvent_Event
    {
        /// <summary>
        /// The runtime's COM event plumbing connects handlers added to this event. Each callback
        /// carries the short value that __ProgressEvent_SinkHelper.PercentComplete receives.
        /// </summary>
        public virtual extern event __ProgressEvent_PercentCompleteEventHandler PercentComplete;
        /// <summary>
        /// 0x60030000 matches the id IAbortableOperation declares for Abort, so a late-bound Abort
        /// reaches this method the same way on every progress-reporting class here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030000)]
        public virtual extern void Abort();
        /// <summary>
        /// Unlike the AuditTrail_2Class version, this method takes a Dest VARIANT, and its filters
        /// are optional. An omitted device list is an empty BSTR, both dates may be left out, and
        /// bIncludeDetails defaults to true.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetHistoricEventList([In, MarshalAs(UnmanagedType.Struct)] object Dest, [Optional, In, MarshalAs(UnmanagedType.BStr), DefaultParameterValue("")] string sXMLDevList, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaEndDate, [In] bool bIncludeDetails = true);
    }

    /// <summary>
    /// It has the same progress-event source as AuditTrailClass but a different Guid, so new
    /// creates a separate coclass laid out by IAuditTrail_2.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), ComSourceInterfaces("Velledex.AMS.Public.AmsGenericExports.Interop.__ProgressEvent\0\0"), ClassInterface(ClassInterfaceType.None), Guid("85CF17A2-E6BF-11D6-916D-006097235FED")]
    public class AuditTrail_2Class : IAuditTrail_2, AuditTrail_2, __ProgressEvent_Event
    {
        public virtual extern event __ProgressEvent_PercentCompleteEventHandler PercentComplete;
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030000)]
        public virtual extern void Abort();
        /// <summary>
        /// Every argument is required here. The caller passes a sort order and a maximum record
        /// count, and gets back the record count and a truncation flag in two out VARIANTs
        /// alongside the returned list.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetHistoricEventList([In, MarshalAs(UnmanagedType.BStr)] string sXMLDevList, [In, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, [In, MarshalAs(UnmanagedType.Struct)] object vaEndDate, [In, MarshalAs(UnmanagedType.BStr)] string sSortOrder, [In, MarshalAs(UnmanagedType.Struct)] object nMaxRecords, [MarshalAs(UnmanagedType.Struct)] out object pvaRecordCount, [MarshalAs(UnmanagedType.Struct)] out object pbTruncated);
        /// <summary>
        /// GetCount takes the same optional device-list and date-range filters as the audit
        /// GetHistoricEventList at DispId 1. An omitted list is sent as an empty BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetCount([Optional, In, MarshalAs(UnmanagedType.BStr), DefaultParameterValue("")] string sXMLDevList, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaEndDate);
    }

    /// <summary>
    /// This calibration coclass reports progress through __ProgressEvent. Its two queries share one
    /// signature and differ only in DispId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("Velledex.AMS.Public.AmsGenericExports.Interop.__ProgressEvent\0\0"), Guid("FDDB0C2F-D0C8-4395-9351-0BFCCD7C0C5A"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class CalibrationClass : _Calibration, Calibration, __ProgressEvent_Event
    {
        public virtual extern event __ProgressEvent_PercentCompleteEventHandler PercentComplete;
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030000)]
        public virtual extern void Abort();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetCalibrationData([In, MarshalAs(UnmanagedType.Struct)] object Dest, [Optional, In, MarshalAs(UnmanagedType.BStr), DefaultParameterValue("")] string sXMLDevList, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaEndDate);
        /// <summary>
        /// The optional filters behave as in GetCalibrationData. Only DispId 2 selects the schedule
        /// query rather than the data query.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetCalibrationSchedule([In, MarshalAs(UnmanagedType.Struct)] object Dest, [Optional, In, MarshalAs(UnmanagedType.BStr), DefaultParameterValue("")] string sXMLDevList, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaEndDate);
    }

    /// <summary>
    /// This class has Abort plus four queries at DispIds 1 to 4. The first two take one XML string
    /// that defaults to empty, and the last two take a device list and an optional date range.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("29719664-DEA3-4C9E-B69B-BBA5E05B6927"), ComSourceInterfaces("Velledex.AMS.Public.AmsGenericExports.Interop.__ProgressEvent\0\0"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class DeviceParamsClass : _DeviceParams, DeviceParams, __ProgressEvent_Event
    {
        public virtual extern event __ProgressEvent_PercentCompleteEventHandler PercentComplete;
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x60030000)]
        public virtual extern void Abort();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetDeviceList([In, MarshalAs(UnmanagedType.Struct)] object Dest, [In, MarshalAs(UnmanagedType.BStr)] string sXMLParams = "");
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetAllLocations([In, MarshalAs(UnmanagedType.Struct)] object Dest, [In, MarshalAs(UnmanagedType.BStr)] string sXMLInputParams = "");
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetCommonParams([In, MarshalAs(UnmanagedType.Struct)] object Dest, [Optional, In, MarshalAs(UnmanagedType.BStr), DefaultParameterValue("")] string sXMLDevList, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaEndDate);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetDevSpecificParams([In, MarshalAs(UnmanagedType.Struct)] object Dest, [Optional, MarshalAs(UnmanagedType.BStr), In, DefaultParameterValue("")] string sXMLDevList, [Optional, In, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, [MarshalAs(UnmanagedType.Struct), In, Optional] object vaEndDate);
    }

    /// <summary>
    /// This class sources _IDeviceStatusEvents instead of __ProgressEvent and declares no Abort.
    /// </summary>
    [ComImport, ComSourceInterfaces("Velledex.AMS.Public.AmsGenericExports.Interop._IDeviceStatusEvents\0\0"), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("604AF83F-E54E-4932-9181-02F95FE394F7"), ClassInterface(ClassInterfaceType.None)]
    public class DeviceStatusClass : IDeviceStatus, DeviceStatus, _IDeviceStatusEvents_Event
    {
        /// <summary>
        /// strXMLRequest has no default, unlike the XML arguments of the other queries, so every
        /// caller must supply it.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetDeviceStatus([In, MarshalAs(UnmanagedType.Struct)] object vDestination, [In, MarshalAs(UnmanagedType.BStr)] string strXMLRequest);
    }

    /// <summary>
    /// FDual means the interface can be called through its vtable or through IDispatch by DispId.
    /// Member order and ids must match the server's interface, or a call lands in the wrong slot.
    /// </summary>
    [ComImport, Guid("642808C9-78A1-40E0-B17D-E9F2EA504280"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IAMSSystemInfo
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetAMSSystemInfo([In, MarshalAs(UnmanagedType.Struct)] object Dest, [In, MarshalAs(UnmanagedType.BStr)] string sXMLRequest = "");
    }

    /// <summary>
    /// FNonExtensible declares the dispatch members fixed, so late binding cannot find extra
    /// members on this interface at run time.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual), Guid("5E94B080-B60D-4130-B545-8661AE0BBCFC")]
    public interface IAMSWirelessServices
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetDeviceLocations([In, MarshalAs(UnmanagedType.BStr)] string strInputXML, [MarshalAs(UnmanagedType.BStr)] out string strOutputXML);
    }

    /// <summary>
    /// This is the base for cancellable operations. Its single Abort uses DispId 0x60030000, the id
    /// every Abort in this namespace carries.
    /// </summary>
    [ComImport, Guid("414608BC-E114-4721-94D7-9248B22B0607"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IAbortableOperation
    {
        [DispId(0x60030000), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Abort();
    }

    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("85CF17A1-E6BF-11D6-916D-006097235FED")]
    public interface IAuditTrail_2 : IAbortableOperation
    {
        /// <summary>
        /// Imported COM interfaces must list inherited members again, so Abort is redeclared here
        /// to keep it in the first vtable slot ahead of the methods of IAuditTrail_2.
        /// </summary>
        [DispId(0x60030000), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Abort();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetHistoricEventList([In, MarshalAs(UnmanagedType.BStr)] string sXMLDevList, [In, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, [MarshalAs(UnmanagedType.Struct), In] object vaEndDate, [MarshalAs(UnmanagedType.BStr), In] string sSortOrder, [MarshalAs(UnmanagedType.Struct), In] object nMaxRecords, [MarshalAs(UnmanagedType.Struct)] out object pvaRecordCount, [MarshalAs(UnmanagedType.Struct)] out object pbTruncated);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCount([Optional, MarshalAs(UnmanagedType.BStr), In, DefaultParameterValue("")] string sXMLDevList, [Optional, MarshalAs(UnmanagedType.Struct), In] object vaBeginDate, [Optional, MarshalAs(UnmanagedType.Struct), In] object vaEndDate);
    }

    [ComImport, Guid("AF6D2A5F-8351-42F2-8D76-D93D543D9215"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IDeviceStatus
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetDeviceStatus([In, MarshalAs(UnmanagedType.Struct)] object vDestination, [In, MarshalAs(UnmanagedType.BStr)] string strXMLRequest);
    }

    /// <summary>
    /// IVLServices has the same single member and DispId as IAMSWirelessServices but its own
    /// interface id, so a COM object answers QueryInterface for each one separately.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual), Guid("2A06E3A6-4261-4BA5-892E-07C493422BAA")]
    public interface IVLServices
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetDeviceLocations([In, MarshalAs(UnmanagedType.BStr)] string strInputXML, [MarshalAs(UnmanagedType.BStr)] out string strOutputXML);
    }
}

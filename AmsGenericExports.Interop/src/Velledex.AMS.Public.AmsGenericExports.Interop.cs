/*
 * Declares COM interop interfaces for export operations on a native component, so .NET code can
 * call them through early-bound vtable calls or late-bound IDispatch calls. Each query interface
 * takes a destination VARIANT, optionally a device list as a BSTR and begin and end dates as
 * VARIANTs, and returns a VARIANT. The delegate and dispinterface at the end describe a
 * percent-complete progress callback.
 */
namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Declared dual, so its members must stay in the native vtable order, and its DispIds must
    /// stay fixed for IDispatch callers.
    /// </summary>
    [ComImport, Guid("09BEE11A-85CD-4BF3-B785-E9BD6411E4E6"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface _AuditTrail : IAbortableOperation
    {
        /// <summary>
        /// A ComImport interface does not take vtable slots from its base interface, so Abort is
        /// declared again here to keep the first slot at the native position.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)]
        void Abort();

        /// <summary>
        /// If an optional VARIANT argument is left out from C#, the call passes Type.Missing, which
        /// COM sees as a missing parameter rather than a date. An omitted sXMLDevList is sent as an
        /// empty BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetHistoricEventList(
            [In, MarshalAs(UnmanagedType.Struct)] object Dest, 
            [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] string sXMLDevList, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaEndDate, 
            [In] bool bIncludeDetails = true);
    }

    /// <summary>
    /// The Abort slot comes first, then the two queries, with DispIds 1 and 2 in declaration order.
    /// </summary>
    [ComImport, Guid("AEE03191-AFC8-48FF-BEC3-7AEF0EAC9C40"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface _Calibration : IAbortableOperation
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)]
        void Abort();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCalibrationData(
            [In, MarshalAs(UnmanagedType.Struct)] object Dest, 
            [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] string sXMLDevList, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaEndDate);
        
        /// <summary>
        /// The parameter list matches GetCalibrationData, so the same device-list and date-range
        /// arguments work for both calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCalibrationSchedule(
            [In, MarshalAs(UnmanagedType.Struct)] object Dest, 
            [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] string sXMLDevList, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaEndDate);
    }

    /// <summary>
    /// The four queries follow Abort with DispIds 1 to 4. Reordering them would shift the vtable
    /// calls.
    /// </summary>
    [ComImport, Guid("9195E57B-69F5-4DB8-A8DA-E85ACF38FE5D"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface _DeviceParams : IAbortableOperation
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)]
        void Abort();

        /// <summary>
        /// Unlike the date-range methods, this one has no Optional attribute. Its empty-string
        /// default comes only from the C# default value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetDeviceList(
            [In, MarshalAs(UnmanagedType.Struct)] object Dest, 
            [In, MarshalAs(UnmanagedType.BStr)] string sXMLParams = "");
        
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetAllLocations(
            [In, MarshalAs(UnmanagedType.Struct)] object Dest, 
            [In, MarshalAs(UnmanagedType.BStr)] string sXMLInputParams = "");
            
        /// <summary>
        /// Has the same optional argument shape as the audit and calibration queries.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCommonParams(
            [In, MarshalAs(UnmanagedType.Struct)] object Dest, 
            [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] string sXMLDevList, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaBeginDate, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaEndDate);
        
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetDevSpecificParams(
            [In, MarshalAs(UnmanagedType.Struct)] object Dest, 
            [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] string sXMLDevList, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaBeginDate,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object vaEndDate);
    }

    /// <summary>
    /// Its signature matches PercentComplete, taking the percentage as a 16-bit short.
    /// </summary>
    [ComVisible(false)]
    public delegate void __ProgressEvent_PercentCompleteEventHandler([In] short nPct);

    /// <summary>
    /// Declared pure IDispatch and hidden, so calls reach it only through IDispatch::Invoke with
    /// DispId 1.
    /// </summary>
    [Guid("62026176-6173-4E6A-B314-FBEC009D574C"), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface __ProgressEvent
    {
        /// <summary>
        /// PreserveSig keeps the managed signature exactly as written, with no HRESULT-to-exception
        /// rewriting.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1)]
        void PercentComplete([In] short nPct);
    }
}

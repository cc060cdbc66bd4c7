/*
 * Wraps a registered COM class so managed code can create it and call GetDeviceLocations, which
 * passes XML text in and receives XML text back, both as BSTR strings.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    /// <summary>
    /// Constructing this class with new activates the COM object registered under this Guid, and
    /// the runtime forwards each extern call to it.
    /// </summary>
    [ComImport]
    [Guid("D560B361-F440-4559-BE69-C438AD534182")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class VLServicesClass : IVLServices, VLServices
    {
        // Methods
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void GetDeviceLocations([In][MarshalAs(UnmanagedType.BStr)] string strInputXML, [MarshalAs(UnmanagedType.BStr)] out string strOutputXML);
    }
}

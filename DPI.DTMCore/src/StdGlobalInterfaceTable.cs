/*
 * Declares COM interop for the Global Interface Table, which stores an interface pointer under a
 * numeric cookie so it can be fetched or revoked later, plus a ComImport class bound to the
 * table's class ID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SOLRELIO.DTM
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000146-0000-0000-C000-000000000046")]
    public interface IGlobalInterfaceTable
    {
        /// <summary>
        /// The returned cookie is the key for the later get and revoke calls.
        /// </summary>
        uint RegisterInterfaceInGlobal(
            [MarshalAs(UnmanagedType.IUnknown)]object pUnk,
            [In] ref Guid riid);

        void RevokeInterfaceFromGlobal(
            uint dwCookie);

        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetInterfaceFromGlobal(
            uint dwCookie,
            [In] ref Guid riid);
    }

    /// ***********************************************************************
    /// GIT Wrapper
    /// ***********************************************************************
    [ComImport]
    [Guid("00000323-0000-0000-C000-000000000046")]
    public abstract class StdGlobalInterfaceTable
    {
        public abstract IGlobalInterfaceTable GetRunningObjectTable();
    };
}

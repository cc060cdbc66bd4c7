/*
 * Declares the managed side of a native HART driver interface: an enum of network usage states,
 * plus P/Invoke entry points and the structures they marshal. hart_open takes the port handle by
 * reference so the native side can write it, and the other entry points take that handle by value.
 * Each entry point returns a raw int status to the caller.
 */
using System.Runtime.InteropServices;

namespace SOLRELIO.HART
{
    /// <summary>
    /// HART network usage details
    /// </summary>
    public enum NetworkUsageStatus
    {
        /// <summary>
        /// Listed first, so it is the value 0 and the default of an unassigned NetworkUsageStatus.
        /// </summary>
        None,
        Idle,
        PrimaryMasterToSlave,
        SecondaryMasterToSlave,
        SlaveToPrimaryMaster,
        SlaveToSecondaryMaster,
        BurstToPrimaryMaster,
        BurstToSecondaryMaster
    };

    #region Native Methods

    /// <summary>
    /// Entry points and structures of the native HART driver interface
    /// </summary>
    internal static class NativeMethods
    {

        // defined in the dll
        internal const int MAX_PACKET_SIZE = 284;



        [DllImport("AmsHartDriverInterface.dll", EntryPoint = "hart_open")]
        internal static extern int hart_open(string port_name, ref short port_handle);

        [DllImport("AmsHartDriverInterface.dll", EntryPoint = "hart_configure")]
        internal static extern int hart_configure(short port_handle, ref CONFIG_DATA config_data);

        [DllImport("AmsHartDriverInterface.dll", EntryPoint = "hart_subscribe")]
        internal static extern int hart_subscribe(short port_handle, byte subscription_mask);

        [DllImport("AmsHartDriverInterface.dll", EntryPoint = "hart_register")]
        internal static extern int hart_register(short port_handle, ref REGISTRY registry);

        [DllImport("AmsHartDriverInterface.dll", EntryPoint = "hart_write")]
        internal static extern int hart_write(short port_handle, ref HART_MESSAGE hart_wmsg);

        [DllImport("AmsHartDriverInterface.dll", EntryPoint = "hart_read")]
        internal static extern int hart_read(short port_handle, ref HART_MESSAGE hart_message);

        [DllImport("AmsHartDriverInterface.dll", EntryPoint = "hart_close")]
        internal static extern int hart_close(short port_handle);

        /// <summary>
        /// Sequential layout keeps fields in declaration order, so the order must match the native
        /// structure; reordering or retyping a field corrupts the data passed to hart_configure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CONFIG_DATA {
            public ushort master_type;
            public ushort baud_rate;
            public ushort num_retries;
            public ushort num_preambles;
        }


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct HART_MESSAGE {
            /// <summary>
            /// The array is marshaled inline as exactly MAX_PACKET_SIZE bytes. Allocate it with 284
            /// elements before calling hart_write or hart_read, since a shorter array cannot be
            /// marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PACKET_SIZE)]
            public byte[] packet;
            public short size;
            public short type;
            public short id;
            public short status;
        }

        /// <summary>
        /// The four uint fields are each 32 bits wide, giving a 16-byte block passed by reference
        /// to hart_register.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct REGISTRY {
            public uint hWnd;
            public uint uMsg;
            public uint wParam;
            public uint lParam;
        }
    }
    #endregion

}

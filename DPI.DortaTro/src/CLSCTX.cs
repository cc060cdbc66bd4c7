/*
 * Bit flags for the COM class context, naming where a server may be activated; values combine with
 * bitwise OR.
 */
using System;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Flags allows combinations such as INPROC_SERVER | LOCAL_SERVER, which gives 0x00000005; the
    /// uint base keeps the mask an unsigned 32-bit value.
    /// </summary>
    [Flags]
    public enum CLSCTX : uint
    {
        INPROC_SERVER = 0x00000001,
        INPROC_HANDLER = 0x00000002,
        LOCAL_SERVER = 0x00000004,
        INPROC_SERVER16 = 0x00000008,
        REMOTE_SERVER = 0x00000010,
        INPROC_HANDLER16 = 0x00000020,
        RESERVED1 = 0x00000040,
        RESERVED2 = 0x00000080,
        RESERVED3 = 0x00000100,
        RESERVED4 = 0x00000200,
        NO_CODE_DOWNLOAD = 0x00000400,
        RESERVED5 = 0x00000800,
        NO_CUSTOM_MARSHAL = 0x00001000,
        ENABLE_CODE_DOWNLOAD = 0x00002000,
        NO_FAILURE_LOG = 0x00004000,
        DISABLE_AAA = 0x00008000,
        ENABLE_AAA = 0x00010000,
        FROM_DEFAULT_CONTEXT = 0x00020000,
        ACTIVATE_32_BIT_SERVER = 0x00040000,
        ACTIVATE_64_BIT_SERVER = 0x00080000
    };
}

/*
 * Declares structs shaped after native records, using interop layout attributes: alert payloads,
 * date and time records, object element descriptors, trend buffers, device-description attribute
 * records, and the native day and interface codes. Explicit-layout structs act as C unions,
 * placing several views on the same bytes so the reader picks the view that fits the data. The
 * other structs use the default sequential layout, so field order here sets the marshaled order.
 * Reordering or resizing a field shifts every offset after it.
 */
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.FieldBus.Wrapper
{
    #region Structures

    /// <summary>
    /// Every view starts at offset 0, so the struct is as large as its largest member and writing
    /// one view overwrites the others. The struct itself does not record which view holds the
    /// current data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct alertData2_t
    {
        [FieldOffset(0)]
        public nifAlertAnalogData_t analog;
        [FieldOffset(0)]
        public nifAlertDiscreteData_t discrete;
        [FieldOffset(0)]
        public nifAlertUpdateData_t update;
        [FieldOffset(0)]
        public nifAlertStandardDiagnosticsData_t stdDiag;
        [FieldOffset(0)]
        public nifAlertHSEFieldDiagnosticsData_t hseDiag;
    };
    /// <summary>
    /// A four-byte union. On a little-endian machine, relativeIndex reads the low two bytes of
    /// floatAlarmData and discreteAlarmData reads the lowest byte. For example, 1.0f (0x3F800000)
    /// reads back as relativeIndex 0.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct alertData_t
    {
        [FieldOffset(0)]
        public float floatAlarmData;
        [FieldOffset(0)]
        public byte discreteAlarmData;
        [FieldOffset(0)]
        public ushort relativeIndex;
    };
    /// <summary>
    /// Fields marshal in declared order. A plain bool marshals by default as a four-byte BOOL, not
    /// one byte, while dayOfWeek is a one-byte Day_t, so these widths decide every later offset.
    /// </summary>
    internal struct FF_Date_t
    {
        public Int32 msec;
        public byte min;
        public bool summerTime;
        public byte hour;
        public Day_t dayOfWeek;
        public byte dayOfMonth;
        public byte month;
        public byte year;
    };
    internal struct FF_TimeOfDay_t
    {
        public Int64 msec;
        public Int32 day;
    };
    /// <summary>
    /// Two 64-bit halves kept apart. Nothing here combines them into one number, and nifTime_t
    /// below does the same with 32-bit halves.
    /// </summary>
    internal struct FF_Time_t
    {
        public Int64 upper;
        public Int64 lower;
    };
    /// <summary>
    /// ByValArray inlines the three reserved bytes, so subCode (4) + value (1) + reserved (3) puts
    /// relativeIndex at offset 8 and sourceBlockIndex at 12, 16 bytes in all.
    /// </summary>
    internal struct nifAlertHSEFieldDiagnosticsData_t
    {
        public UInt32 subCode;
        public byte value;
	    [MarshalAs(UnmanagedType.ByValArray, SizeConst=3)]
	    public byte[] reserved;
	    public UInt32 relativeIndex; 
	    public UInt32 sourceBlockIndex;
    };
    /// <summary>
    /// Same head as the HSE record, but sourceBlockIndex is a ushort: 4 + 1 + 3 + 4 + 2 = 14 bytes,
    /// padded to 16 for four-byte alignment.
    /// </summary>
    internal struct nifAlertStandardDiagnosticsData_t
    {
        public UInt32 subCode;
        public byte value;
	    [MarshalAs(UnmanagedType.ByValArray, SizeConst=3)]
        public byte[] reserved;
	    public UInt32 relativeIndex; 
	    public ushort sourceBlockIndex;
    };
    /// <summary>
    /// The fields total 2 + 2 + 4 = 8 bytes, with relativeIndex at offset 4.
    /// </summary>
    internal struct nifAlertUpdateData_t
    {
        public ushort staticRevision;
        public ushort reserved;
        public UInt32 relativeIndex;
    };
    internal struct nifObjElem_t
    {
        public ushort objTypeIndex;
        public ushort objSize;
    };
    internal struct nifTime_t
    {
        public UInt32 upper;
        public UInt32 lower;
    };
    /// <summary>
    /// The array fields carry no MarshalAs size, so each holds a managed array reference rather
    /// than inline data.
    /// </summary>
    internal struct trendData_t
    {
        public byte[] d;
        public byte[] bs;
        public float[] f;
    } ;
    #endregion

    #region Enumerations

    /// <summary>
    /// Uses the same values as the public Day enum, so a cast between Day_t and Day keeps the
    /// weekday.
    /// </summary>
    internal enum Day_t
        : byte
    {
        MONDAY = 1,
        TUESDAY = 2,
        WEDNESDAY = 3,
        THURSDAY = 4,
        FRIDAY = 5,
        SATURDAY = 6,
        SUNDAY = 7
    }
    /// <summary>
    /// Codes 0, 1 and 3 have no name here, and FFI_USB (8) has no LinkType counterpart.
    /// </summary>
    internal enum nifInterfaceType_t
    {
        FFI_PCMCIA = 2,
        FFI_ENET = 4,
        FFI_HSEH1_LD = 5,
        FFI_PCI = 6,
        FFI_OFFLINE = 7,
        FFI_USB = 8,
        FFI_MAX = 9,
        FFI_INVALID = 100
    } ;

    #endregion
}

namespace NationalInstruments.FieldBus.Wrapper.Attribute
{
    #region Structures

    internal struct BIT_ENUM_STATUS
    {
        public Int32 status_class;
    }
    internal struct DESC_REF
    {
        public Int32 id;
        public Int16 type;
    }
    internal struct ENUM_VALUE
    {
        public Int16 evaled;
        public Int32 val;
        public string desc;
        public string help;
        public Int32 func_class;
        public BIT_ENUM_STATUS status;
        public Int32 actions;
    }
    /// <summary>
    /// The list structs in this namespace share one shape: two Int16 counters and an array. Nothing
    /// in this code ties either counter to list.Length.
    /// </summary>
    internal struct ENUM_VALUE_LIST
    {
        public Int16 count;
        public Int16 limit;
        public ENUM_VALUE[] list;
    }
    /// <summary>
    /// Pairs a type code and a size with the val union that stores the number itself.
    /// </summary>
    internal struct EXPR
    {
        public Int16 type;
        public Int16 size;
        public val val;
    }
    internal struct FLAT_ARRAY
    {
        public Int32 id;
        public FLAT_MASKS masks;
        public Int32 num_of_elements;
        public string help;
        public string label;
        public Int32 type;
        public Int32 resp_codes;
    }
    internal struct FLAT_MASKS
    {
        public Int32 bin_exists;
        public Int32 bin_hooked;
        public Int32 attr_avail;
        public Int32 dynamic;
    }
    internal struct FLAT_RECORD
    {
        public Int32 id;
        public FLAT_MASKS masks;
        public MEMBER_LIST members;
        public string help;
        public string label;
        public Int32 resp_codes;
    }
    internal struct FLAT_VAR
    {
        public Int32 id;
        public FLAT_MASKS masks;
        public Int32 class_attr;
        public Int32 handling;
        public string help;
        public string label;
        public TYPE_SIZE type_size;
        public string display;
        public string edit;
        public ENUM_VALUE_LIST enums;
        public Int32 index_item_array;
        public Int32 resp_codes;
        public FLAT_VAR_MISC misc;
    }
    internal struct FLAT_VAR_MISC
    {
        public string unit;
        public Int32 read_time_out;
        public Int32 write_time_out;
        public RANGE_DATA_LIST min_val;
        public RANGE_DATA_LIST max_val;
        public EXPR scale;
        public Int32 valid;
    }
    internal struct ITEM_ID_LIST
    {
        public Int16 count;
        public Int16 limit;
        public Int32[] list;
    }
    internal struct MEMBER
    {
        public Int16 evaled;
        public Int32 name;
        public DESC_REF refence;
        public string desc;
        public string help;
    }
    internal struct MEMBER_LIST
    {
        public Int16 count;
        public Int16 limit;
        public MEMBER[] list;
    }
    internal struct OP_REF
    {
        public Int32 id;
        public Int32 subindex;
        public Int16 type;
    }
    internal struct RANGE_DATA_LIST
    {
        public Int16 count;
        public Int16 limit;
        public EXPR[] list;
    }
    internal struct TYPE_SIZE
    {
        public Int16 type;
        public Int16 size;
    }
    /// <summary>
    /// All members start at offset 0, giving an 8-byte union sized by d. The fields f, u and i
    /// share the first four bytes, and u and i are both Int32, so they read identically. On a
    /// little-endian machine, d = 1.0 (0x3FF0000000000000) reads back as i = 0.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct val
    {
        [FieldOffset(0)]
        public float f;
        [FieldOffset(0)]
        public double d;
        [FieldOffset(0)]
        public Int32 u;
        [FieldOffset(0)]
        public Int32 i;
    }

    #endregion
}

namespace NationalInstruments.Internal
{
    #region Class
    /// <summary>
    /// Plain const strings. Being constants, they are copied into any referencing assembly at
    /// compile time, so a change takes effect there only after that code is rebuilt.
    /// </summary>
    internal static class NiAssemblyInfo
    {
        internal const string Version = "4.0.1.3000";
        internal const string Title = "NI-FBUS .Net DLL";
        internal const string CompanyName = "National Instruments Corp.";
        internal const string ProductName = "National Instruments NI-FBUS Software";
        internal const string CopyRightInfo = "Copyright (C) 1996-2010 National Instruments Corp.";
        internal const string TradeMark = "NI-FBUS";
    }
    #endregion
}

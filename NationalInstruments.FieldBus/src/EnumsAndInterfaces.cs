/*
 * Declares the shared vocabulary of the fieldbus library: plain enums for alerts, block kinds,
 * weekdays, link interfaces and trends, element data-type and parameter object codes with a second
 * set of alias names on the same numbers, the negative error codes, and two lookup interfaces.
 * Nothing here holds state or runs logic. The other types only have to agree on the numeric
 * values. Aliased members are equal values, so comparisons treat FF_FLOAT and Float as one case,
 * and a switch cannot list both names as separate labels.
 */
using System;

namespace NationalInstruments.FieldBus
{
    #region Enumerations

    public enum AlertType : int
    {
        ALERT_ANALOG = 0,
        ALERT_DISCRETE = 1,
        ALERT_UPDATE = 2,
        ALERT_STANDARD_DIAGNOSTICS = 3
    }

    /// <summary>
    /// Each value is a single bit, so kinds combine: FunctionBlock | TransducerBlock is 3, and
    /// ToString on 3 yields both names joined by a comma. Zero has no name.
    /// </summary>
    [Flags()]
    public enum BlockType : int
    {
        FunctionBlock = 1,
        TransducerBlock = 2,
        ResouceBlock = 4
    }

    /// <summary>
    /// Numbering runs from Monday = 1 to Sunday = 7, unlike System.DayOfWeek, where Sunday is 0. A
    /// plain cast between the two therefore does not keep the same day, and default(Day) is 0,
    /// which matches no member.
    /// </summary>
    public enum Day : byte
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7
    }

    /// <summary>
    /// Values 2 and 4 to 7 equal the wrapper's nifInterfaceType_t codes, so casting between the two
    /// keeps the member name for those values.
    /// </summary>
    public enum LinkType : int
    {
        /// <summary>A link whose interface type is not known yet (the value of a new Link).</summary>
        LINK_BUS = 0,
        FFI_ISA = 1,
        FFI_PCMCIA = 2,
        FFI_CNET_LD = 3,
        FFI_ENET = 4,
        FFI_HSEH1_LD = 5,
        FFI_PCI = 6,
        FFI_OFFLINE = 7
    }

    public enum TrendType : int
    {
        TREND_FLOAT = 0,
        TREND_DISCRETE = 1,
        TREND_BITSTRING = 2
    }

    #endregion
}

namespace NationalInstruments.FieldBus.ElementHandler
{
    #region Enumerations

    public enum ElementType : int
    {
        FF_BOOLEAN = 1,
        FF_INTEGER8 = 2,
        FF_INTEGER16 = 3,
        FF_INTEGER32 = 4,
        FF_UNSIGNED8 = 5,
        FF_UNSIGNED16 = 6,
        FF_UNSIGNED32 = 7,
        FF_FLOAT = 8,
        FF_VISIBLE_STRING = 9,
        FF_OCTET_STRING = 10,
        FF_DATE = 11,
        FF_TIMEOFDAY = 12,
        FF_TIME_DIFF = 13,
        FF_BIT_STRING = 14,
        /// <summary>
        /// The FF_ codes jump from 14 to 21. Codes 15 and 16 are reused below by the array views,
        /// and 17 to 20 carry no name.
        /// </summary>
        FF_TIME_VALUE = 21,

        // Names the SOLRELIO FF frames use for the same types.
        Boolean = FF_BOOLEAN,
        /// <summary>
        /// Each alias is the same value as its FF_ counterpart, so Enum.ToString on such a value
        /// may print either name, and code that compares by name rather than value can miss a
        /// match.
        /// </summary>
        Integer8 = FF_INTEGER8,
        Integer16 = FF_INTEGER16,
        Integer32 = FF_INTEGER32,
        Unsigned8 = FF_UNSIGNED8,
        Unsigned16 = FF_UNSIGNED16,
        Unsigned32 = FF_UNSIGNED32,
        Float = FF_FLOAT,
        VisibleString = FF_VISIBLE_STRING,
        OctetString = FF_OCTET_STRING,
        Date = FF_DATE,
        TimeOfDay = FF_TIMEOFDAY,
        // Array views of the frames; no element of the object dictionary carries these codes.
        ArrayOfUnsigned8 = 15,
        ArrayOfUnsigned16 = 16
    }

    #endregion

    #region Interfaces

    /// <summary>
    /// Gives two ways to reach an Element of an implementer, by name or by position.
    /// </summary>
    public interface IElement
    {
        Element GetElementByName(string name);
        Element GetElementByIndex(int index);
    }

    #endregion
}

namespace NationalInstruments.FieldBus.ExceptionHandler
{
    #region Enumerations

    /// <summary>
    /// Zero is success and every failure is negative. The numbering has gaps: -65 to -69 and -271
    /// to -275 have no name, and E_UNDEFINED sits at -999 between -70 and -256. Casting an
    /// arbitrary status int can therefore give an unnamed value, which ToString prints as a bare
    /// number.
    /// </summary>
    public enum ErrorCode : int
    {
        E_OK = 0,
        E_INVALID_DESCRIPTOR = -1,
        E_NOT_FOUND = -2,
        E_MULTIPLE = -3,
        E_TIMEOUT = -4,
        E_BAD_ARGUMENT = -5,
        E_RESOURCES = -6,
        E_BUF_TOO_SMALL = -7,
        E_CONFIG_ERROR = -8,
        E_SYMBOL_FILE_NOT_FOUND = -9,
        E_CONCURRENCY_FULL = -10,
        E_COMM_ERROR = -11,
        E_OBSOLETE_DESC = -12,
        E_SERVER_NOT_RESPONDING = -13,
        E_OBSOLETE_DEVICE = -14,
        E_VCR_FULL = -15,
        E_LINKAGE_FULL = -16,
        E_TREND_FULL = -17,
        E_DEVICE_NOT_CLEARED = -18,
        E_PUB_VCR_NOT_CONFIGURED = -19,
        E_LAS_SCHED_FULL = -20,
        E_FB_SCHED_FULL = -21,
        E_DEVICE_IS_NOT_MASTER = -22,
        E_SCHED_NOT_IN_DEVICE = -23,
        E_DD_LOOKUP_FAILED = -24,
        E_DD_LOAD_FAILED = -25,
        E_DD_TYPE_UNSUPPORTED = -26,
        E_ORDINAL_NUM_OUT_OF_RANGE = -27,
        E_SM_NOT_OPERATIONAL = -28,
        E_SM_NOT_INITIALIZED = -29,
        E_OBJECT_UNDEFINED = -30,
        E_DEVICE_OUT_OF_MEMORY = -31,
        E_OBJECT_STATE_CONFLICT = -32,
        E_ILLEGAL_PARAMETER = -33,
        E_OBJECT_ACCESS_DENIED = -34,
        E_OBJECT_ACCESS_UNSUPPORTED = -35,
        E_ACC_ELEM_UNSUPPORTED = -36,
        E_PARAMETER_CHECK = -37,
        E_EXCEED_LIMIT = -38,
        E_WRONG_MODE_FOR_REQUEST = -39,
        E_WRITE_IS_PROHIBITED = -40,
        E_DATA_NEVER_WRITABLE = -41,
        E_BLOCK_INSTANTIATE_FAILURE = -42,
        E_BLOCK_DELETE_FAILURE = -43,
        E_ALARM_ACKNOWLEDGED = -44,
        E_SERVER_CONNECTION_LOST = -45,
        E_OTHER = -46,
        E_BAD_DEVICE_DATA = -47,
        E_TOO_MANY_ENTRIES_SPECIFIED = -48,
        E_PARTIAL_CONFIG = -49,
        E_DEVICE_CHANGED = -50,
        E_OBSOLETE_BLOCK = -51,
        E_APPLICATION_UNREACHABLE = -52,
        E_VFD_CHANGED = -53,
        E_NETWORK_DISTURBED = -54,
        E_METHOD_ALREADY_EXECUTING = -55,
        E_RUNTIME_ERROR = -56,
        E_BUF_TOO_LARGE = -57,
        E_ASSEMBLY_OBJECT_FULL = -58,
        E_INVALID_INTERFACE = -59,
        E_ACTION_OBJECTS_UNSUPPORTED = -60,
        E_SOFTWARE_DNWLD_NOT_SUPPORT = -61,
        E_SHUTDOWN_FORCE = -62,
        E_FILE_NOT_FOUND = -63,
        E_REGKEY_NOT_FOUND = -64,
        E_INTERFACE_INVALID = -70,
        E_UNDEFINED = -999,
        E_OFFLINE_ERROR = -256,
        E_BLOCK_NOT_EXIST_IN_CFF = -257,
        E_MIB_PARAM_NAME_NOT_FOUND = -258,
        E_OFF_DEVICE_NODE_INVALID = -259,
        E_CFF_NOT_FOUND = -260,
        E_NULL_POINTER = -261,
        E_DEVICE_NOT_FOUND = -262,
        E_OFFLINE_NOT_SUPPORTED = -263,
        E_REVISON_EQUAL = -264,
        E_SET_ADDRESS_FAILED = -265,
        E_CFF_LOAD_FAILED = -266,
        E_CFF_NOT_LOAD = -267,
        E_CFF_SECT_NOT_FOUND = -268,
        E_CFF_VAR_NOT_FOUND = -269,
        E_CFF_DATA_BAD = -270,
        E_OFFLINE_TOO_MANY_DEVICES = -276
    }

    #endregion
}

namespace NationalInstruments.FieldBus.ParameterHandler
{
    #region Interfaces

    /// <summary>
    /// Mirrors IElement for parameters, with one read by name and one by index, each returning a
    /// Parameter.
    /// </summary>
    public interface IParameter
    {
        Parameter ReadParameterByName(string name);
        Parameter ReadParameterByIndex(int index);
    }

    #endregion

    #region Enumerations

    /// <summary>
    /// Code 1 has no name, and 0 stands for a parameter whose object type is not known yet.
    /// </summary>
    public enum ParameterType : int
    {
        /// <summary>No object (the value of a parameter before its type is known).</summary>
        ODT_NULL = 0,
        ODT_DOMAIN = 2,
        ODT_PI = 3,
        ODT_EVENT = 4,
        ODT_SIMPLETYPE = 5,
        ODT_STRUCTTYPE = 6,
        ODT_SIMPLEVAR = 7,
        ODT_ARRAY = 8,
        ODT_RECORD = 9,
        ODT_VARLIST = 10,

        // Names the SOLRELIO FF frames use for the same object codes.
        Domain = ODT_DOMAIN,
        /// <summary>
        /// Because each alias equals its ODT_ value, a switch can use only one of the two names for
        /// each code.
        /// </summary>
        ProfileInformation = ODT_PI,
        Event = ODT_EVENT,
        SimpleType = ODT_SIMPLETYPE,
        Structure = ODT_STRUCTTYPE,
        SimpleVariable = ODT_SIMPLEVAR,
        Array = ODT_ARRAY,
        Record = ODT_RECORD,
        VariableList = ODT_VARLIST
    }

    #endregion
}

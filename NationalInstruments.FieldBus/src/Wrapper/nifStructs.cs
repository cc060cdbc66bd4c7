using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.FieldBus.Wrapper
{
    #region Structures

    /// <summary>
    /// Managed form of one interface entry of nifGetInterfaceList; the strings are the
    /// NUL-trimmed copies of the native char buffers.
    /// </summary>
    internal class nifInterfaceInfo_t
    {
        /// <summary>
        /// Defaults to "" so entries created before err is checked never read as null.
        /// </summary>
        public string interfaceName = "";
        public string deviceID = "";
    }

    /// <summary>
    /// Managed form of one interface entry of nifGetInterfaceListEx.
    /// </summary>
    internal class nifInterfaceInfoEx_t
    {
        public string interfaceName = "";
        public string deviceID = "";
        /// <summary>
        /// Keeps the enum default when the native type code has no case in nifGetInterfaceListEx.
        /// </summary>
        public nifInterfaceType_t type;
        public uint reserved;
    }

    /// <summary>
    /// Managed form of one VFD entry of nifGetVFDList.
    /// </summary>
    internal class nifVFDInfo_t
    {
        public string vfdTag = "";
        public string vendor = "";
        public string model = "";
        public string revision = "";
        public short ODVersion;
        public ushort numTransducerBlocks;
        public ushort numFunctionBlocks;
        public ushort numActionObjects;
        public ushort numLinkObjects;
        public ushort numAlertObjects;
        public ushort numTrendObjects;
        public ushort numDomainObjects;
        public ushort totalObjects;
        public uint flags;
    }

    /// <summary>
    /// Managed form of one block entry of nifGetBlockList.
    /// </summary>
    internal class nifBlockInfo_t
    {
        public string fbTag = "";
        public ushort startIndex;
        public uint ddName;
        public uint ddItem;
        public ushort ddRev;
        public ushort profile;
        public ushort profileRev;
        public uint executionTime;
        public uint periodExecution;
        public ushort numParams;
        public ushort nextFb;
        public ushort startViewIndex;
        public byte numView3;
        public byte numView4;
        public ushort ordNum;
        public byte blockType;
    }

    /// <summary>
    /// Managed form of one device entry of nifGetDeviceList; HseDeviceInfo stays null for a
    /// device without HSE data.
    /// </summary>
    internal class nifDeviceInfo_t
    {
        public string deviceID = "";
        public string pdTag = "";
        public byte nodeAddress;
        public uint flags;
        public nifHseDeviceInfo_t HseDeviceInfo;
    }

    /// <summary>
    /// Managed form of the HSE data of a device. Setting numH1Ports sizes h1VersionList, which
    /// the wrapper then fills from the native list.
    /// </summary>
    internal class nifHseDeviceInfo_t
    {
        public uint IpAddress;
        public ushort deviceIndex;
        public ushort maxDeviceIndex;
        public uint hseRepeatTime;
        public byte state;
        public byte type;
        public byte deviceRedundancyState;
        public byte duplicateDetectionState;
        public ushort lanRedundancyPort;
        public ushort reserved;
        public uint annunciationVersionNumber;
        public uint hseDeviceVersionNumber;
        /// <summary>
        /// Starts empty so numH1Ports reads 0 until it is set.
        /// </summary>
        public int[] h1VersionList = new int[0];

        public uint numH1Ports
        {
            get { return (uint)h1VersionList.Length; }
            // Each set replaces the array with a new zeroed one, discarding earlier values, so set
            // the count before copying versions in.
            set { h1VersionList = new int[value]; }
        }
    }

    /// <summary>
    /// Managed form of the object description of nifGetObjectType: the object code and one
    /// entry (type index, size) per element.
    /// </summary>
    internal struct nifObjTypeList_t
    {
        public byte objectCode;
        public string blockTag;
        /// <summary>
        /// Null when the native call fails; otherwise numElems entries, left at default values if
        /// no native list was returned.
        /// </summary>
        public nifObjElem_t[] allElems;
    }

    /// <summary>
    /// Managed trend data views: 16 floats, 16 discrete bytes or 32 bit-string bytes, all
    /// preallocated for the wrapper's copies.
    /// </summary>
    internal class nifTrendData_t
    {
        public byte trendType;
        public string deviceTag = "";
        public string blockTag = "";
        public string paramName = "";
        public byte sampleType;
        public uint sampleInterval;
        public nifTime_t lastUpdate;
        /// <summary>
        /// 16 bytes, the same length as the native status field copied into it with CopyTo.
        /// </summary>
        public byte[] status = new byte[16];
        /// <summary>
        /// Lengths match the Marshal.Copy counts in nifWaitTrend (16, 16 and 32); shorter arrays
        /// would make those copies throw.
        /// </summary>
        public trendData_t trendData = new trendData_t { f = new float[16], d = new byte[16], bs = new byte[32] };
    }

    /// <summary>
    /// Managed form of nifWaitAlert's record.
    /// </summary>
    internal class nifAlertData_t
    {
        public byte alertType;
        public string deviceTag = "";
        public string blockTag = "";
        public string alarmOrEventName = "";
        public byte alertKey;
        public byte standardType;
        public byte mfrType;
        public byte messageType;
        public byte priority;
        public nifTime_t timeStamp;
        public ushort subCode;
        public ushort unitIndex;
        /// <summary>
        /// Only the member matching alertType 0, 1 or 2 is filled; the rest stay at their defaults.
        /// </summary>
        public alertData_t alertData;
    }

    /// <summary>
    /// Managed form of nifWaitAlert2's record.
    /// </summary>
    internal class nifAlertData2_t
    {
        public byte alertType;
        public string deviceTag = "";
        public string blockTag = "";
        public string alarmOrEventName = "";
        public byte alertKey;
        public byte standardType;
        public byte mfrType;
        public byte messageType;
        public byte priority;
        /// <summary>
        /// Null until a successful nifWaitAlert2 assigns the 3-byte array from the native record.
        /// </summary>
        public byte[] reserved;
        public nifTime_t timeStamp;
        /// <summary>
        /// Only the member matching alertType 0 to 3 is filled; the rest stay at their defaults.
        /// </summary>
        public alertData2_t alertData2;
    }

    /// <summary>
    /// Analog alert data: sub code, the float value, relative index and unit index.
    /// </summary>
    internal struct nifAlertAnalogData_t
    {
        public UInt32 subCode;
        public float value;
        public UInt32 relativeIndex;
        public ushort unitIndex;
    };

    /// <summary>
    /// Discrete alert data: sub code, the discrete value and relative index.
    /// </summary>
    internal struct nifAlertDiscreteData_t
    {
        public UInt32 subCode;
        public byte value;
        public UInt32 relativeIndex;
    };

    #endregion
}

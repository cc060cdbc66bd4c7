/*
 * Declares two enums, ProfileType and ProtocolType, with every member pinned to an explicit
 * integer.
 */
namespace PRINENOR.Database
{
    /// <summary>
    /// The numbers skip 6, 7 and 14, so casting one of those ints to ProfileType gives an unnamed
    /// value instead of an error; Enum.IsDefined reports false for it.
    /// </summary>
    public enum ProfileType
    {
        TorqueProfileType = 0,
        ArchiveTorqueProfileType = 1,
        PSTTorqueProfileType = 2,
        FSTTorqueProfileType = 3,
        PSTArchiveTorqueProfileType = 4,
        FSTArchiveTorqueProfileType = 5,
        PSTPressureProfileType = 8,
        PSTArchivePressureProfileType = 9,
        MaxTorqueProfileType = 10,
        TorqueCurveType = 11,
        ReferenceTorqueCurveType = 12,
        SelfCalibrationPressureProfileType = 13,
        PSTReferenceCurveProfileType = 15,
        EFSCurve = 16,
        EFSReferenceCurve = 17
    }
    public enum ProtocolType
    {
        Modbus = 0,
        HART = 1,
        Fieldbus = 2,
        ModbusOverBluetooth = 3,
        RS232 = 4,
        XTERS232OverBluetooth = 5,
        RTSACPOverBluetooth = 6,
        RTSACP = 7,
        RTSTCP = 8
    }
}

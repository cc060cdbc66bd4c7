/*
 * Gathers the database column names as string constants, one per column, so code can refer to a
 * column by identifier instead of repeating its text. Each value is a compile-time const, so the
 * C# compiler copies the literal into every referencing assembly. An edited value therefore only
 * takes effect in code that is rebuilt. Four entries take their text from DbConstants, which keeps
 * those names identical in both classes.
 */
using System;

namespace PRINENOR.Database
{
    /// <summary>
    /// The class is static and holds only const fields, so nothing here is created or changed at
    /// run time. The literal, not the identifier, is what ends up in use. Renaming an identifier
    /// leaves its column text untouched, while editing a literal changes every place that uses it.
    /// </summary>
    public static class DbColumnNames
    {
        /// <summary>
        /// The same text, Tag, is also a table name in DbTableNames, so one string serves as a
        /// table name or a column name depending on where it is used.
        /// </summary>
        public const string Tag = @"Tag";
        public const string TagKey = @"TagKey";
        public const string GroupLabel = @"GroupLabel";
        public const string SubgroupLabel = @"SubgroupLabel";
        public const string DatasetID = @"DatasetID";
        public const string CustomIconNumber = @"CustomIconNumber";
        public const string ActuatorPollingAddress = @"ActuatorPollingAddress";
        /// <summary>
        /// Notes, like Description below, has the same text as a table name in DbTableNames.
        /// </summary>
        public const string Notes = @"Notes";
        public const string GroupNum = @"GroupNum";
        public const string Creator = @"Creator";
        public const string HARTTag = @"HARTTag";
        /// <summary>
        /// SubgroupLabel1 to SubgroupLabel4 are strings separate from SubgroupLabel above, so none
        /// of them can stand in for another.
        /// </summary>
        public const string SubgroupLabel1 = @"SubgroupLabel1";
        public const string SubgroupLabel2 = @"SubgroupLabel2";
        public const string SubgroupLabel3 = @"SubgroupLabel3";
        public const string SubgroupLabel4 = @"SubgroupLabel4";
        public const string TagDescription = @"TagDescription";
        public const string ActuatorSN = @"ActuatorSN";
        public const string UseDefaultActuatorIcon = @"UseDefaultActuatorIcon";
        public const string ActuatorModel = @"ActuatorModel";
        public const string ActuatorType = @"ActuatorType";
        public const string MuxAddress = @"MuxAddress";
        public const string LoopNum = @"LoopNum";
        public const string DCSLoop = @"DCSLoop";
        public const string ProtocolType = @"ProtocolType";
        public const string LastUpdated = @"LastUpdated";
        public const string Description = @"Description";
        public const string OpenTorque = @"OpenTorque";
        public const string CloseTorque = @"CloseTorque";
        public const string OpenProfile = @"OpenProfile";
        public const string CloseProfile = @"CloseProfile";
        public const string ProfileType = @"ProfileType";
        public const string CurveID = @"CurveID";
        public const string DatasetType = @"DatasetType";
        public const string AlarmLogs = @"AlarmLogs";
        public const string DeviceRevision = @"DeviceRevision";
        public const string LastUpdateUser = @"LastUpdateUser";
        /// <summary>
        /// As with every entry, the text is matched literally, so any change to the string, even a
        /// single letter, addresses a different column.
        /// </summary>
        public const string Compatability = @"Compatability";
        public const string FFTag = @"FFTag";
        public const string HARTTagLong = @"HARTTagLong";
        public const string BluetoothTag = @"BluetoothTag";
        public const string ModbusTag = @"ModbusTag";
        public const string XTERS232Tag = @"XTERS232Tag";
        public const string RTSACPTag = @"RTSACPTag";
        public const string DeviceNetTag = @"DeviceNetTag";
        public const string ProfibusTag = @"ProfibusTag";
        public const string CCMRevision = @"CCMRevision";
        public const string APDRevision = @"APDRevision";
        public const string LDMRevision = @"LDMRevision";
        public const string EHOVarient = @"EHOVarient";
        public const string ACMRevision = @"ACMRevision";
        public const string RDM1Revision = @"RDM1Revision";
        public const string RDM2Revision = @"RDM2Revision";
        public const string Node = @"Node";
        /// <summary>
        /// These four take their value from DbConstants rather than from a literal. Because both
        /// fields are const, the compiler resolves them to the same string, so changing
        /// DbConstants.ParameterType also changes this column name.
        /// </summary>
        public const string ParameterType = DbConstants.ParameterType;
        public const string StartTimeStamp = DbConstants.StartTimeStamp;
        public const string EndTimeStamp = DbConstants.EndTimeStamp;
        public const string ParameterValues = DbConstants.ParameterValues;
        public const string FirmwareDate = @"FirmwareDate";
        public const string FirmwareMonth = @"FirmwareMonth";
        public const string FirmwareYear = @"FirmwareYear";
        public const string DisablePorts = @"DisablePorts";
        public const string CustomCharacterizationPoints = @"CustomCharacterizationPoints";
        public const string UserId = @"UserId";
        /// <summary>
        /// This is only the column's name; the class holds no credential value.
        /// </summary>
        public const string Password = @"Password";
        public const string SecurityGroup = @"SecurityGroup";
        /// <summary>
        /// Nine column names share the Privilege prefix, running from here through
        /// PrivilegeApplicationSetup.
        /// </summary>
        public const string PrivilegeConfigurationSelection = @"PrivilegeConfigurationSelection";
        public const string PrivilegeChangeDeviceMode = @"PrivilegeChangeDeviceMode";
        public const string PrivilegeRunValveSignatureTest = @"PrivilegeRunValveSignatureTest";
        public const string PrivilegeCalibrateDevice = @"PrivilegeCalibrateDevice";
        public const string PrivilegeConfigureDevice = @"PrivilegeConfigureDevice";
        public const string PrivilegeChangeDeviceProtection = @"PrivilegeChangeDeviceProtection";
        public const string PrivilegeAddDeleteModifyDatabaseTags = @"PrivilegeAddDeleteModifyDatabaseTags";
        public const string PrivilegeUserAndSystemAdministration = @"PrivilegeUserAndSystemAdministration";
        public const string PrivilegeApplicationSetup = @"PrivilegeApplicationSetup";
        public const string MajorVer = @"MajorVer";
        public const string MinorVer = @"MinorVer";
        public const string DBKey = @"DBKey";
        public const string IOStatus = @"IOStatus";
        public const string TaskType = @"TaskType";
        public const string Status = @"Status";
        public const string EventDescription = @"EventDescription";
        public const string TimeStamp = @"TimeStamp";
        public const string SchedulerFrequency = @"SchedulerFrequency";
        public const string Parameters = @"Parameters";
        public const string NextTime = @"NextTime";
        public const string EventCategory = @"EventCategory";
        /// <summary>
        /// Inside this class an unqualified Type refers to this string constant, hiding System.Type
        /// from the using directive. Code here that needs the reflection type must write
        /// System.Type.
        /// </summary>
        public const string Type = @"Type";
        public const string EventId = @"EventId";
        public const string RetryForever = @"RetryForever";
        public const string NumberOfMinutesToRetry = @"NumberOfMinutesToRetry";
        /// <summary>
        /// Month, Week, Day, Hours and Minutes are five separate column names.
        /// </summary>
        public const string Month = @"Month";
        public const string Week = @"Week";
        public const string Day = @"Day";
        public const string Hours = @"Hours";
        public const string Minutes = @"Minutes";
        public const string EventSource = @"EventSource";
        public const string CCMDate = @"CCMDate";
        public const string APDDate = @"APDDate";
        public const string LDMDate = @"LDMDate";
        public const string ACMDate = @"ACMDate";
        public const string RDM1Date = @"RDM1Date";
        public const string RDM2Date = @"RDM2Date";
        public const string SetPointStatus = @"SetPointStatus";
        public const string PositionStatus = @"PositionStatus";
        public const string TorqueStatus = @"TorqueStatus";
        public const string PressureStatus = @"PressureStatus";
        public const string PSTStartPosition = @"PSTStartPosition";
        public const string PSTEndPosition = @"PSTEndPosition";
        public const string PSTTravelLimit = @"PSTTravelLimit";
        public const string HARTUniqueID = @"HARTUniqueID";
        public const string AMSDeviceID = @"AMSDeviceID";
        public const string Mode = @"Mode";
        public const string CloseSpeedControlONTime = @"CloseSpeedControlONTime";
        public const string OpenSpeedControlONTime = @"OpenSpeedControlONTime";
        public const string AntiWaterHammerONTime = @"AntiWaterHammerONTime";
        /// <summary>
        /// These underscore forms are strings distinct from the ONTime names just above, for
        /// example CloseSpeedControl_ONTime versus CloseSpeedControlONTime. Both spellings exist,
        /// so the one used must match the column being read.
        /// </summary>
        public const string CloseSpeedControl_ONTime = @"CloseSpeedControl_ONTime";
        public const string OpenSpeedControl_ONTime = @"OpenSpeedControl_ONTime";
        public const string AntiWaterHammer_ONTime = @"AntiWaterHammer_ONTime";
        public const string ParameterSetVersion = @"ParameterSetVersion";
        public const string AntiWaterHammerSpeedControlOFFTime = @"AntiWaterHammerSpeedControlOFFTime";
        /// <summary>
        /// This pairs with AntiWaterHammerSpeedControlOFFTime above, following the same underscore
        /// pattern.
        /// </summary>
        public const string AntiWaterHammerSpeedControl_OFFTime = @"AntiWaterHammerSpeedControl_OFFTime";
        /// <summary>
        /// ActuatorSN above is a different string, so the two constants address different columns.
        /// </summary>
        public const string ActuatorSerialNumber = @"ActuatorSerialNumber";
        public const string XTEActuatorType = @"XTEActuatorType";
        public const string PSTCurvePart1 = @"PSTCurvePart1";
        public const string PSTCurvePart2 = @"PSTCurvePart2";
        public const string PSTTorqueCurveActuatorClosed = @"PSTTorqueCurveActuatorClosed";
        public const string ActuatorNumber = @"ActuatorNumber";
        public const string ControlNumber = @"ControlNumber";
        public const string DeviceDisplaySerialNumber = @"DeviceDisplaySerialNumber";
        public const string DisplayLogikBasisFirmwareNumber = @"DisplayLogikBasisFirmwareNumber";
        public const string AuxAnalogInput = @"AuxAnalogInput";
        public const string AuxAnalogInputmA = @"AuxAnalogInputmA";
        /// <summary>
        /// This is a regular literal rather than a verbatim one. With no backslashes or quotes
        /// inside, both forms give the same string.
        /// </summary>
        public const string BusType = "BusType";
    }
}

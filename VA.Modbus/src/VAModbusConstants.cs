namespace PRINENOR.Modbus
{
    /// <summary>
    /// Modbus component specific run time constants.
    /// </summary>
    public static class VAModbusConstants
    {
#pragma warning disable SA1310
        /// <summary>
        /// Export map task element name.
        /// </summary>
        public const string MPAPortExportMap = "MPAPortExportMap";
        /// <summary>
        /// Maximum value of modbus register.
        /// </summary>
        public const ushort MAX_REGISTER_VALUE = 0xFFFF;
        /// <summary>
        /// XTE Actuator type Value.
        /// </summary>
        public const string PellalorXTEActuatorTypeValue = "XTE";
        /// <summary>
        /// Lantavo ICON Actuator type Value.
        /// </summary>
        public const string LantavoICONActuatorTypeValue = "ICO";
        /// <summary>
        /// Lantavo ICON Actuator type Value.
        /// </summary>
        public const string LantavoICONActuatorTypeValue_IC3 = "IC3";

#pragma warning restore SA1310
    }
}

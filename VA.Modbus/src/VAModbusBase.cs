namespace PRINENOR.Modbus.Base
{
    /// <summary>
    /// Ids of the blind and dead-zone coils of the RDM slave map (keys of VAModbusCoilCollection).
    /// </summary>
    public static class VAModbusCoilID
    {
        /// <summary>
        /// Ids run from 1 to 16 with no gaps or repeats. Two coils sharing a value could not be
        /// told apart by id.
        /// </summary>
        public const short BlindTiltControlSensorInputReset = 1;
        public const short BlindTiltControlWindSpeedDetection = 2;
        public const short BlindTiltControlBadWeather = 3;
        public const short BlindTiltControlTemperatureChanged = 4;
        public const short BlindElevationControlSensorInputReset = 5;
        public const short BlindRepeatOpenClose = 6;
        public const short DeadZoneStartedTimeMeasuring = 7;
        public const short DeadZoneSensorOpenCloseWatchDog = 8;
        public const short DeadZoneResetting = 9;
        /// <summary>
        /// Ids 10 to 16 come after the dead-zone group, so the tilt and elevation coils do not form
        /// one continuous block of ids.
        /// </summary>
        public const short BlindTiltControlClose = 10;
        public const short BlindTiltControlOpen = 11;
        public const short BlindTiltControlZeroPosition = 12;
        public const short BlindTiltControlRainDetection = 13;
        public const short BlindElevationControlRainDetection = 14;
        public const short BlindElevationControWindDetection = 15;
        public const short BlindElevationControlWindForced = 16;
    }

    /// <summary>
    /// Function codes of the RDM slave map transfer frames (see VAModbusSlaveFunctionCodes) under
    /// the names the slave frame state map uses, and the exception mask of a reply.
    /// </summary>
    public static class VAModbusFrame
    {
        /// <summary>
        /// Bit set in the function code of an exception reply.
        /// </summary>
        public const byte ModbusException = 0x80;

        /// <summary>
        /// Receive map (block number, data).
        /// </summary>
        public const byte ReadRango01FunctionCode = VAModbusSlaveFunctionCodes.ReceiveMapFunctionCode;

        /// <summary>
        /// Send map (block number).
        /// </summary>
        public const byte ReadRango02FunctionCode = VAModbusSlaveFunctionCodes.SendMapFunctionCode;

        /// <summary>
        /// Standard map (data).
        /// </summary>
        public const byte ReadRango04FunctionCode = VAModbusSlaveFunctionCodes.StandardMapFunctionCode;

        /// <summary>
        /// Debug write (data).
        /// </summary>
        public const byte ReadHoldingRegInputFunctionCode = VAModbusSlaveFunctionCodes.DebugWriteFunctionCode;
    }
}

/*
 * Byte codes for firmware download, grouped by high nibble: 0x0_ for Display, 0x4_ for Logik and
 * 0x6_ for Bus. Within each group, low nibbles 1, 2 and F mark bootloader information, write
 * application and application information.
 */
namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Constant class to store the value of RTSACP Firmware Download Function Codes.
    /// </summary>
    public class RTSACPFirmwareDownloadFunctionCode
    {
        public const byte DisplayBootloaderInformation = 0x01;
        public const byte DisplayWriteApplication = 0x02;
        public const byte DisplayApplicationInformation = 0x0f;

        public const byte LogikBootloaderInformation = 0x41;
        public const byte LogikWriteApplication = 0x42;
        public const byte LogikApplicationInformation = 0x4f;

        public const byte BusBootloaderInformation = 0x61;
        public const byte BusWriteApplication = 0x62;
        public const byte BusApplicationInformation = 0x6f;

        public const byte DisplayStartApplication = 0x04;
        public const byte DisplayLogikStartApplication = 0x44;
        /// <summary>
        /// Decimal 100 is 0x64, which falls in the 0x6_ group.
        /// </summary>
        public const byte DisplayLogikBusStartApplication = 100;
    }
}

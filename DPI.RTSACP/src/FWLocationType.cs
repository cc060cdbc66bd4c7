/*
 * The values form three groups that differ in their high bits (0x00, 0x40, 0x60) and share low
 * nibbles 0x1, 0x2, 0x4 and 0xF. Since 0xF overlaps the others, they are distinct codes, not
 * flags.
 */
namespace SOLRELIO.RTSACP
{
    public enum FWLocationType
    {
        DisplayBootloaderInformation = 0x01,
        DisplayWriteApplication = 0x02,
        DisplayStartApplication = 0x04,
        DisplayApplicationInformation = 0x0f,
        LogikBootloaderInformation = 0x41,
        LogikWriteApplication = 0x42,
        DisplayLogikStartApplication = 0x44,
        LogikApplicationInformation = 0x4f,
        BusBootloaderInformation = 0x61,
        BusWriteApplication = 0x62,
        DisplayLogikBusStartApplication = 0x64,
        BusApplicationInformation = 0x6f
    }
}

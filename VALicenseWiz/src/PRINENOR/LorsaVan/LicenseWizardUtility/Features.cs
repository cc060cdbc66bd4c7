/*
 * Licence feature flags as bit values. The tag tiers share bits 0x20, 0x40 and 0x80, so TAG_50
 * equals 0x60 and TAG_UNLIMITED equals 0xA0.
 */
namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    public enum Features
    {
        FACTORY = 0x01,
        MODBUS_TCP_IP = 0x02,        
        STANDARD_DEFAULT_FEATURES = 0x04, 
        HART_MODEM = 0x08,
        HART_MUX = 0x10,
        TAG_10 = 0x20,
        TAG_25 = 0x40,
        TAG_50 = 0x40 + 0x20,
        TAG_125 = 0x80,
        TAG_UNLIMITED = 0x80 + 0x20,
        DATABASE_WITH_SQL_SERVER = 0x0200, 
        IS_DORTATRO = 0x400,
        ADVANCED = 0x0800,
        SERVICE = 0x1000
    }
}

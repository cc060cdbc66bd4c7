using System.Collections.Generic;

namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    /// <summary>
    /// Display names of the licence features.
    /// </summary>
    public static class FeaturesName
    {
        /// <summary>
        /// All five tag sizes share the name "Tag Count", so the name alone does not tell them
        /// apart. Introduction looks for a row named "Service" with status "Yes", so keep that name
        /// in step.
        /// </summary>
        public static readonly Dictionary<Features, string> DictFeatures = new Dictionary<Features, string>()
        {
            { Features.FACTORY, "Factory Settings" },
            { Features.MODBUS_TCP_IP, "Modbus TCP/IP" },
            { Features.STANDARD_DEFAULT_FEATURES, "Modbus Master/Slave" },
            { Features.HART_MODEM, "HART Modem" },
            { Features.HART_MUX, "HART Multiplexer" },
            { Features.TAG_10, "Tag Count" },
            { Features.TAG_25, "Tag Count" },
            { Features.TAG_50, "Tag Count" },
            { Features.TAG_125, "Tag Count" },
            { Features.TAG_UNLIMITED, "Tag Count" },
            { Features.DATABASE_WITH_SQL_SERVER, "Database with SQL Server" },
            { Features.IS_DORTATRO, "DortaTro" },
            { Features.ADVANCED, "Advanced Diagnostics" },
            { Features.SERVICE, "Service" }
        };
    }
}

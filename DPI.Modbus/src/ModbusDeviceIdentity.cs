using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Definitions;
using System.Net;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Modbus Device Identity
    /// </summary>
    public class ModbusDeviceIdentity:DeviceIdentity
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dictionary">persisted data</param>
        public ModbusDeviceIdentity(IDictionary<string, string> dictionary)
            : base(dictionary)
        {
            // Fills defaults before DeviceType is set, so a DEVICETYPE from the persisted data is
            // always replaced by "PhysicalDevice".
            Initialize();

            this.DeviceType = "PhysicalDevice";
        }

        /// <summary>
        /// Sets the host name, a new UID when none is stored and defaults for the missing identity
        /// values.
        /// </summary>
        public override void Initialize()
        {
            // A UID from the persisted data is kept; a new one is created only when none exists.
            this.HostName = Dns.GetHostName();
            // HostName above is replaced by this machine's name on every call, while UID is
            // guarded only by the presence of its key, not by its value.
            if (!ContainsKey("UID"))
            {
                this.UID = Guid.NewGuid();
            }

            // -1 marks a value that was absent from the persisted data; present values are left as
            // loaded.
            if (!ContainsKey("ADDRESS"))
            {
                this.Address = -1;
            }

            if (!ContainsKey("DEVICETYPECODE"))
            {
                this.DeviceTypeCode = -1;
            }

            // SoftwareRevision is guarded by the persisted key SOFTWAREVERSIONID, not by a key
            // named after the property.
            if (!ContainsKey("SOFTWAREVERSIONID"))
            {
                this.SoftwareRevision = -1;
            }

            if (!ContainsKey("DEVICECODE"))
            {
                this.DeviceCode = -1;
            }
        }
    }
}

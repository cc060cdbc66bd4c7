/*
 * Builds the identity of an XTE RS232 device from a property dictionary. Each construction gives
 * the local host name and a new random UID. Address, type code, software revision and device code
 * are set to -1 when the dictionary has no key for them, and DeviceType is always
 * "PhysicalDevice".
 */
using SOLRELIO.Common;
using System;
using System.Collections.Generic;
using System.Net;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Device identity for the XTE RS232 device.
    /// </summary>
    public class XTERS232DeviceIdentity : DeviceIdentity
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public XTERS232DeviceIdentity(IDictionary<string, string> dictionary)
            : base(dictionary)
        {
            // Initialize runs before DeviceType is assigned, so the constructor's value is the one
            // that remains.
            this.Initialize();
            DeviceType = "PhysicalDevice";
        }

        /// <summary>
        /// Initialize values from properties
        /// </summary>
        public override void Initialize()
        {
            HostName = System.Net.Dns.GetHostName();
            // A new Guid is made on each call, so two identities built from the same properties
            // have different UIDs.
            UID = Guid.NewGuid();

            if (!this.ContainsKey("ADDRESS"))
            {
                Address = -1;
            }

            if (!this.ContainsKey("DEVICETYPECODE"))
            {
                DeviceTypeCode = -1;
            }

            if (!this.ContainsKey("SOFTWAREVERSIONID"))
            {
                SoftwareRevision = -1;
            }

            if (!this.ContainsKey("DEVICECODE"))
            {
                DeviceCode = -1;
            }
        }
    }
}

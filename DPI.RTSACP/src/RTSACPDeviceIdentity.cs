using System;
using System.Collections.Generic;
using System.Net;
using SOLRELIO.Common;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// This is used to identify the RTSACPDeviceIdentity.
    /// </summary>
    public class RTSACPDeviceIdentity : DeviceIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPDeviceIdentity"/> class.
        /// </summary>
        /// <param name="dictionary">the dictionary.</param>
        public RTSACPDeviceIdentity(IDictionary<string, string> dictionary)
            : base(dictionary)
        {
            // Initialize runs before DeviceType is set, so DeviceType always ends up as
            // "PhysicalDevice".
            Initialize();
            // Anything that reads DeviceType during Initialize, including an override in a
            // subclass, still sees the value the base constructor left.
            DeviceType = "PhysicalDevice";
        }

        /// <summary>
        /// HostName is always replaced with the local machine's DNS name. The other fields are set
        /// only when their key is absent, so values already present are kept.
        /// </summary>
        public override void Initialize()
        {
            // A UID from the dictionary is kept; a new one is created only when none exists.
            HostName = Dns.GetHostName();
            if (ContainsKey("UID") == false)
            {
                this.UID = Guid.NewGuid();
            }

            // Keys missing from the dictionary are set to -1 to mean unknown.
            if (ContainsKey("ADDRESS") == false)
            {
                this.Address = -1;
            }

            if (ContainsKey("DEVICETYPECODE") == false)
            {
                this.DeviceTypeCode = -1;
            }

            // The key tested is SOFTWAREVERSIONID, while the property that receives the default is
            // SoftwareRevision.
            if (ContainsKey("SOFTWAREVERSIONID") == false)
            {
                this.SoftwareRevision = -1;
            }

            if (ContainsKey("DEVICECODE") == false)
            {
                this.DeviceCode = -1;
            }
        }
    }
}

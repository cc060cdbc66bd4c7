using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.RTSACP 
{
    /// <summary>
    /// RTSACP Device Query
    /// </summary>
    public class RTSACPDeviceQuery : ChannelIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPDeviceQuery"/> class.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public RTSACPDeviceQuery(NamedProperties properties)
        {
            // When the properties have no PORT entry, the literal "PORT" stands in for the port in
            // the key.
            string port = "PORT";

            if (properties.ContainsKey("PORT"))
            {
                port = properties["PORT"];
            }

            // Throws or fails if CONNECTIONTYPE is absent; it is the only required entry.
            string connectionType = properties["CONNECTIONTYPE"];

            string address = string.Empty;

            if (properties.ContainsKey("ADDRESS"))
            {
                address = System.Convert.ToString(properties["ADDRESS"]);
            }

            // Key is "type.port.address", so queries with equal properties hash and print the
            // same.
            _UniqueKey = connectionType + "." + port + "." + address;
            _HashKey = UniqueKey.GetHashCode();
        }

        /// <summary>
        /// Return Hash Code
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return _HashKey;
        }

        /// <summary>
        /// Device Id to String 
        /// </summary>
        /// <returns>Id string representation</returns>
        public override string ToString()
        {
            return UniqueKey;
        }
    }

}

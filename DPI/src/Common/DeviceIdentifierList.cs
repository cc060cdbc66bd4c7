/*
 * A list of DeviceIdentity values with nothing beyond List's own members.
 */
using System.Collections.Generic;

namespace SOLRELIO.Common
{
    public class DeviceIdentifierList : List<DeviceIdentity>
    {
        public DeviceIdentifierList()
        {
        }


    }
}

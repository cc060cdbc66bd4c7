/*
 * Serializable list of DeviceIdentity values that copies itself into a DeviceIdentifierList and
 * builds itself from one. Both copies keep order and share the identity objects by reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SOLRELIO.Common;

namespace SOLRELIO.WCFCore
{
    [CollectionDataContract]
    public class WcfDeviceIdentifierList: List<DeviceIdentity>
    {
        public DeviceIdentifierList CloneToDeviceIdentifierList() 
        {
            var deviceIdentifierList = new DeviceIdentifierList();

            foreach (var di in this)
            {
                deviceIdentifierList.Add(di);
            }

            return deviceIdentifierList;
        }

        /// <summary>
        /// Reads only its argument and never this instance; a null argument returns null and an
        /// empty one returns an empty list.
        /// </summary>
        public WcfDeviceIdentifierList CloneToWcfDeviceIdentifierList(DeviceIdentifierList deviceIdentifierList)
        {
            if (deviceIdentifierList == null)
            {
                return null;
            }

            var wcfDeviceIdentifierList = new WcfDeviceIdentifierList();

            foreach (var di in deviceIdentifierList)
            {
                wcfDeviceIdentifierList.Add(di);
            }

            return wcfDeviceIdentifierList;
        }
    }

}

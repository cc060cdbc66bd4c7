/*
 * Turns the MAC addresses of the network adapters matched by its WMI query into MACAddress
 * identifiers, one for each distinct address. It replaces whatever the store held before.
 */
using SOLRELIO;
using SOLRELIO.Application;
using IOEx;

using ZenvoRix.InstallKey.Common;
using ZenvoRix.InstallKey.ClientSide;

using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;

namespace DwmNative
{
    class MacAddressFinder : IdentifierFinderBase
    {
        /// <summary>
        /// Adapters named Packet Scheduler Miniport are excluded. The base helper reads the
        /// MACAddress column, which is named right after SELECT.
        /// </summary>
        string wqlQuery = "SELECT MACAddress FROM Win32_NetworkAdapter WHERE AdapterTypeId IS NOT NULL AND AdapterTypeId = 0 AND MACAddress IS NOT NULL AND Name <> 'Packet Scheduler Miniport'";
        public MacAddressFinder()
        {
        }
        public override void Collect()
        {
            List<String> values = QueryWmiValues(wqlQuery);

            GetIdentifierStore().Clear();
            foreach (string macAddress in values)
            {
                InstallIdentifier installIdentifier = new InstallIdentifier("MACAddress", macAddress);
                GetIdentifierStore().Add(installIdentifier);
            }
        } 
    }
}

/*
 * Builds a status entry for each local serial port from three sources: the ComPortHelper port
 * list, an exclusive-open probe of each port, and the channels registered in ObjectRegistry. The
 * port list comes from the setup API, or from the framework's port names when that yields nothing.
 * Each entry starts as Available or InUse from the probe. It becomes InUseByServer when a
 * registered channel's PORT property names it. A static lock makes concurrent calls probe ports
 * and build their lists one at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using SOLRELIO.Common;
using SOLRELIO.Network;
using System.IO.Ports;

namespace SOLRELIO.Util
{
    public class PortStatusFinder
    {
        /// <summary>
        /// The lock is static and shared by every instance, so calls made through different
        /// PortStatusFinder objects still take turns.
        /// </summary>
        private static object _Lock = new object();
        
        /// <summary>
        /// Query all the available port information.
        /// Resolve port names to the corresponding port status.
        /// Always return a groomed list of port information.
        /// </summary>
        /// <param name="context">The operation context under which this operation executes.</param>
        /// <param name="portStatusList">The PortStatusList of ports.</param>
        /// <returns>The status of the operation.</returns>
        public StatusCode GetPortStatus(OperationContext context, out PortStatusList portStatusList)
        {
            // A null context throws ArgumentNullException before any port is touched.
            Guard.ArgumentNotNull(context, @"context");
            StatusCode status = StatusCode.Good;
            portStatusList = new PortStatusList();
            List<PortInfo> pinfo = new List<PortInfo>();
            try
            {
                //This returns the list of all serial ports in the local computer.
                pinfo = ComPortHelper.GetPortInformation();
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, @"Error while getting Port information in GetPortStatus", ex);
                status = new StatusCode(FDAStatusCodes.Bad);
                DiagnosticInfo di = new DiagnosticInfo();
                di.StatusCode = status;
                di.AdditionalInfo = "Error while getting Port information " + ex.Message;

                // On this path the caller receives a Bad status and an empty list.
                return status;
            }

            // GetPortInformation logs its own failures and returns an empty list, so this fallback
            // covers both a machine with no setup-API ports and a failed lookup. Fallback entries
            // get Type 0 and the name as description.
            if (pinfo == null || pinfo.Count == 0)
            {
                //This returns the list of all serial ports in the local computer.
                pinfo = new List<PortInfo>();
                string[] serialPorts = SerialPort.GetPortNames();
                foreach (var port in serialPorts)
                {
                    PortInfo portInfo = new PortInfo();
                    portInfo.Type = 0;
                    portInfo.Description = port;
                    portInfo.Name = port;
                    pinfo.Add(portInfo);
                }
            }

            lock (_Lock)
            {
                if (pinfo != null)
                {
                    // based on each serial port in the local machine check the availability and populate the PortStatus structure.
                    foreach (var pinfoItem in pinfo)
                    {
                        PortStatus portStatus = new PortStatus();
                        portStatus.Name = pinfoItem.Name;
                        // Description carries the port name and FriendlyName carries the device
                        // description, e.g. Description COM3 with FriendlyName USB Serial Port
                        // (COM3).
                        portStatus.Description = pinfoItem.Name;
                        portStatus.FriendlyName = pinfoItem.Description;
                        portStatus.PortType = pinfoItem.Type;
                        bool inUse = false;
                        inUse = ComPortHelper.IsInUse(pinfoItem.Name);

                        // IsInUse returns true when the exclusive open succeeded, so true maps to
                        // Available. For example, COM3 held open by another program fails the open
                        // and becomes InUse.
                        if (inUse == true) 
                        { 
                            portStatus.Status = PortStatus.Available; 
                        }
                        else 
                        { 
                            portStatus.Status = PortStatus.InUse; 
                        }
                        try
                        {
                            List<IChannel> solrelioChannels = ObjectRegistry.GetInstance().GetAll<IChannel>();
                            if (solrelioChannels != null)
                            {
                                // Any matching channel overrides the probe result with
                                // InUseByServer.
                                foreach (IChannel channel in solrelioChannels)
                                {
                                    string port;
                                    if (channel.ConnectionProperties.TryGetValue(@"PORT", out port))
                                    {
                                        // String equality here is ordinal and case-sensitive, so a
                                        // PORT value of com3 does not match the name COM3.
                                        if (pinfoItem.Name == port.ToString())
                                        {
                                            portStatus.Status = PortStatus.InUseByServer;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, @"Error while getting Port information ", ex);
                            status = new StatusCode(FDAStatusCodes.Bad);
                            DiagnosticInfo di = new DiagnosticInfo();
                            di.StatusCode = status;
                            di.AdditionalInfo = "Error while getting Port information " + ex.Message;

                             // An exception here ends the call with Bad. The current port is not
                             // added, so the list holds only the ports finished before it.
                             // Returning from inside the lock block releases the lock.
                             return status;
                        }

                        portStatusList.Add(portStatus);
                    }
                }
            }
            // Good means every port was probed and added.
            return status;
        }
    }
}

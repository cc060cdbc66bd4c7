#region Using Directives

using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.RTSACP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

using System.Threading;

#endregion

namespace PRINENOR.RTSACP
{
    /// <summary>
    /// Class to Find RTSACP Devices
    /// </summary>
    public class VARTSACPDeviceFinder : RTSACPDeviceFinder
    {
        #region Protected Methods
 
        /// <summary>
        /// This function will be called by timer
        /// This function will read from the device and update peer list
        /// </summary>
        protected override DiagnosticInfo PollDevice()
        {
            // Stays null when the protocol version read fails, so callers see no diagnostic for
            // that case. Later branches overwrite it with the result of the last step reached.
            DiagnosticInfo diagnosticInfo = null;
            try
            {
                RTSACPDeviceIdentity deviceIdentity = new RTSACPDeviceIdentity(this.ConnectionProperties);
                OperationContext opContext = new OperationContext();
                // The same context, and so the same retry count, is reused for the actuator number
                // read further down.
                opContext.NumberOfRetry = 3;
                Item item = new Item("VA_ProtocolVersion");

                ItemValueResult itemValueResult = null;
                // All three checks must pass before the value is parsed. A failed read only logs
                // and then falls through to the disconnect.
                if (StatusCode.IsGood(this._DataSource.Read(opContext, item, out itemValueResult, out diagnosticInfo)) && itemValueResult.Value != null && itemValueResult.IsSuccess())
                {
                    Version vasupportedACPProtocolVersion = new Version("2.0");
                    // Version throws on text without a dot, such as "2". The outer catch logs that
                    // and returns an error in place of the read's good diagnostic.
                    Version currentACPProtocolVersion = new Version(itemValueResult.Value.ToString());

                    // Only the major part is compared, so "2.7" is accepted and "3.0" or "1.9" is
                    // rejected.
                    if (vasupportedACPProtocolVersion.Major == currentACPProtocolVersion.Major)
                    {
                        // Starting the Encryption after succesful read. [Version 2.0.2]
                        diagnosticInfo = _DataSource.StartEncryption();

                        // If the encryption is not started successfully then don't call the current user level for device authentication"
                        if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                        {
                            // Set the current user level for device authentication
                            diagnosticInfo = _DataSource.SetCurrentUserLevel();

                            // If the logon is not successful then don't proceed device finder discovery
                            if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                            {
                                // Every device is given the same fixed code, so the registry
                                // lookup below always uses "32778". It never uses a value read
                                // from the device.
                                deviceIdentity.Address = this._DataSource.Address;
                                deviceIdentity.DeviceTypeCode = 32778;
                                deviceIdentity.SoftwareRevision = deviceIdentity.DeviceTypeCode;
                                deviceIdentity.DeviceCode = deviceIdentity.DeviceTypeCode;

                                ACPMemoryClone clone = new ACPMemoryClone();

                                // A newly constructed object is never null, so the else branch
                                // below does not run.
                                if (clone != null)
                                {
                                    if (clone.ReadAndUpdateXML(this._DataSource))
                                    {
                                        DeviceInformationDefinition deviceInformationDefinition = this.GetDeviceInformation(deviceIdentity);

                                        if (deviceInformationDefinition != null)
                                        {
                                            deviceIdentity.DeviceModel = deviceInformationDefinition.Name;
                                            deviceIdentity.IsSupported = true;
                                        }
                                        else
                                        {
                                            // Chained assignment sets both to "Unknown". The tag
                                            // is replaced by the read below in either case.
                                            deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                                            deviceIdentity.IsSupported = false;
                                        }

                                        //Add the DeviceTag property to the identity [Version 2.0.1]
                                        item = new Item("VA_ActuatorNumber");

                                        ItemValueResult result = null;
                                        // The read has its own diagnostic: a failed read only
                                        // gives the default tag, and the device is still listed
                                        // with a good poll. Convert.ToString turns a null Value
                                        // into an empty string, so a null value falls through to
                                        // the default tag.
                                        DiagnosticInfo tagDiagnosticInfo = null;
                                        if (StatusCode.IsGood(this._DataSource.Read(opContext, item, out result, out tagDiagnosticInfo)) && result != null && !string.IsNullOrEmpty(Convert.ToString(result.Value)))
                                        {
                                            // Control characters 0x01 to 0x1F become underscores
                                            // after trimming. For example, "AB\tC " becomes
                                            // "AB_C".
                                            string deviceTag = System.Text.RegularExpressions.Regex.Replace(result.Value.ToString().Trim(), @"[\x01-\x1F]", "_");

                                            // The tag is capped at 32 characters, so a
                                            // 40-character tag keeps only its first 32.
                                            deviceIdentity.DeviceTag = (deviceTag.Length > 32) ? deviceTag.Substring(0, 32) : deviceTag;
                                        }
                                        else
                                        {
                                            deviceIdentity.DeviceTag = "RTS";
                                        }

                                        // The device is listed even when IsSupported is false, so
                                        // unknown models still show up.
                                        this.AddDeviceList(deviceIdentity);

                                        Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), string.Format("Device found and Device Model is {0}", deviceIdentity.DeviceModel));
                                    }
                                    else
                                    {
                                        // No device is added and any earlier entry for this port
                                        // is left in place.
                                        diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.DeviceRegisterMapReadingNotWorking, AdditionalInfo = "res_FailedToReadRegisterMap" };
                                    }
                                }
                                else
                                {
                                    deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                                    deviceIdentity.IsSupported = false;

                                    Log.Error(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), string.Format("Failed To Read Register Map."));

                                    if (base.DeviceList != null)
                                    {
                                        // The match is on the connection type only, so just the
                                        // first entry of that type is removed, even if several
                                        // ports share it.
                                        if (base.DeviceList.Where(D => D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                                        {
                                            base.DeviceList.Remove(base.DeviceList.Where(D => D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //Remove the existing device list which has been found for particular port
                        if (base.DeviceList != null)
                        {
                            // The port's existing entry is dropped before the incompatibility is
                            // reported, so stale devices do not stay listed.
                            if (base.DeviceList.Where(D => D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                            {
                                base.DeviceList.Remove(base.DeviceList.Where(D => D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                            }
                        }

                        diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.DeviceParameterSetVersionNotCompatible, AdditionalInfo = "res_ParameterSetVersionNotCompatible" };

                        Log.Error(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), string.Format("Parameter Set Version Not Compatible."));
                    }
                }
                else
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), "First time reading: ProtocolVersion failed...");
                }

                // The device is disconnected here on every path that does not throw. When an
                // exception is thrown, the catch below disconnects it.
                this._DataSource.Disconnect();

                // Progress is cleared only once at least one device is known, so polling continues
                // while the list is empty.
                if ((DeviceList != null) && (DeviceList.Count > 0))
                {
                    IsInProgres = false;
                }
            }
            catch (Exception exp)
            {
                // The exception is logged at debug level and swallowed. A success from a step
                // before the failure is replaced by an error, as in the Bluetooth finder, so the
                // caller does not take the failed poll for a good one.
                Log.Debug(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." +
                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                    MethodBase.GetCurrentMethod().Name,
                    "Poll device not worked. Issue details: " + exp.Message
                    );

                if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.DeviceRegisterMapReadingNotWorking, AdditionalInfo = "res_FailedToReadRegisterMap" };
                }

                this._DataSource.Disconnect();
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Looks up the model definition by device code. A device reporting code 0 falls back to
        /// the "0" entry and is given code 32778.
        /// </summary>
        private DeviceInformationDefinition GetDeviceInformation(RTSACPDeviceIdentity deviceIdentity)
        {
            DeviceInformationDefinition deviceInformationDefinition = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.DeviceCode.ToString());

            // The fallback is taken only when the code is 0 and has no entry of its own.
            if (deviceInformationDefinition == null && deviceIdentity.DeviceCode == 0)
            {
                //For Invalid devices which are sending DeviceCode 0, considering as the RTS ACP device and Proceeding.
                deviceInformationDefinition = DeviceRegistry.Configuration.GetDeviceInformation("0");

                deviceIdentity.DeviceCode = 32778;
            }

            return deviceInformationDefinition;
        }

        public override void Stop()
        {
            // Sets the stop flag to true and the progress flag to false in one statement.
            this.IsInProgres = !(this._IsStop = true);
        }

        public override void RemoveDevices(string port)
        {
            // An empty or missing list is a no-op.
            if (DeviceList == null || DeviceList.Count <= 0) { return; }
            // Iterating backwards keeps the remaining indexes valid while items are removed.
            for (int index = DeviceList.Count - 1; index >= 0; index--)
            {
                DeviceIdentity device = DeviceList[index];
                // Null entries are skipped. The port comparison is exact and case-sensitive.
                if (device != null && device.Port.Equals(port))
                {
                    DeviceList.Remove(device);
                }
            }
        }

        #endregion
    }
}

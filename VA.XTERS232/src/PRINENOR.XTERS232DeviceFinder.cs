/*
 * Identifies the device on one serial connection and records it in the finder's device list.
 * PollDevice reads three identification items through the shared data source and turns them into a
 * device code. It looks that code up in the device registry and names the device, either from a
 * tag read off the device or from a synthesized model-and-address tag. It then replaces any list
 * entry of the same connection type. Stop sets the shared _IsStop flag, which PollDevice checks
 * before its first read and again after the tag read. RemoveDevices drops entries by port.
 */
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.XTERS232;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace PRINENOR.XTERS232
{
    public class VAXTERS232DeviceFinder : XTERS232DeviceFinder
    {
        /// <summary>
        /// Runs one complete identification pass and clears IsInProgres at every exit. When the
        /// stop flag is seen, it returns without disconnecting and without touching DeviceList.
        /// </summary>
        protected override void PollDevice()
        {
            // Waits 25 ms, then checks for a stop request before any traffic is sent.
            Thread.Sleep(25);
            if (_IsStop)
            {
                IsInProgres = false;
                Log.Info(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), string.Format("Polling is stopped for port {0}", this.ConnectionProperties["PORT"]));
                return;
            }
            // The identity starts from the connection properties and is filled in step by step
            // below. It is published only if it passes the check before AddDeviceList.
            XTERS232DeviceIdentity xTERS232DeviceIdentity = new XTERS232DeviceIdentity(this.ConnectionProperties);
            // This context allows up to three retries. The same object is reused for the tag read,
            // which sets the count to 3 again first.
            OperationContext operationContext = new OperationContext()
            {
                NumberOfRetry = 3
            };
            ItemCollection itemCollection = new ItemCollection()
            {
                new Item("VA_SoftwareVersionID"),
                new Item("VA_LantavoBettisActuatorType"),
                new Item("VA_BaseBoardRevision")
            };
            ItemValueResultCollection itemValueResultCollection;
            DiagnosticInfoCollection diagnosticInfoCollection;
            // All three identification items go out in a single read, so one failing item fails
            // the whole identification.
            StatusCode statusCode = this._DataSource.Read(operationContext, itemCollection, out itemValueResultCollection, out diagnosticInfoCollection);
            // Identification is skipped when the status is not good, when no results come back, or
            // when any single item reports failure. statusCode keeps the read's value, which later
            // decides whether the device is added.
            if (!StatusCode.IsGood(statusCode) || itemValueResultCollection == null || (itemValueResultCollection != null && (from itemValue in itemValueResultCollection
                                                                                                    where !itemValue.IsSuccess()
                                                                                                    select itemValue).Count<ItemValueResult>() > 0))
            {
                Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), "First time reading object 148 failed...");
            }
            else
            {
                // Results are matched by exact, case-sensitive name. An item that is absent gives
                // null, which the next condition rejects.
                ItemValueResult softwareVersionResult = itemValueResultCollection.FirstOrDefault<ItemValueResult>((ItemValueResult itemValueResult) => itemValueResult.Name.Equals("VA_SoftwareVersionID"));
                ItemValueResult actuatorTypeResult = itemValueResultCollection.FirstOrDefault<ItemValueResult>((ItemValueResult itemValueResult) => itemValueResult.Name.Equals("VA_LantavoBettisActuatorType"));
                ItemValueResult baseBoardRevisionResult = itemValueResultCollection.FirstOrDefault<ItemValueResult>((ItemValueResult itemValueResult) => itemValueResult.Name.Equals("VA_BaseBoardRevision"));
                // -1 is only a placeholder; it is overwritten by int.TryParse before it is used.
                int deviceTypeCode = -1;
                Version baseBoardVersion = null;
                // The software version must parse as an integer and the board revision must be
                // non-empty. The board revision must also parse as a dotted version.
                if (softwareVersionResult == null || actuatorTypeResult == null || baseBoardRevisionResult == null || softwareVersionResult != null && !int.TryParse(Convert.ToString(softwareVersionResult.Value), out deviceTypeCode) || baseBoardRevisionResult != null && string.IsNullOrEmpty(Convert.ToString(baseBoardRevisionResult.Value)) || !Version.TryParse(Convert.ToString(baseBoardRevisionResult.Value), out baseBoardVersion))
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), "Failed to read values of initial parameters.");
                }
                else
                {

                    // Convert.ToString turns a null value into an empty string, so the Equals
                    // tests in the switch never run on null.
                    string actuatorType = Convert.ToString(actuatorTypeResult.Value);
                    // The parsed type code is the default for both DeviceCode and
                    // SoftwareRevision. Type codes outside 0 to 4 keep it, so type 7 is looked up
                    // in the registry as "7".
                    xTERS232DeviceIdentity.DeviceTypeCode = deviceTypeCode;
                    xTERS232DeviceIdentity.SoftwareRevision = xTERS232DeviceIdentity.DeviceTypeCode;
                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.DeviceTypeCode;
                    // Type codes 0 to 4 are remapped using the actuator type and the board
                    // revision. The Version comparison is per component and numeric, so "9.5"
                    // counts as below "9.44" (5 < 44) and "9.44.1" as not below. Example: type 0,
                    // actuator "XTE", board "9.50" gives 50 ≥ 44 and so 36866.
                    switch (deviceTypeCode)
                    {
                        // Code 0 branches three ways. "XTE" gives 36864 or 36866, "IC3" gives
                        // 36865 or 36867, and any other actuator gives 36863 whatever the board
                        // revision.
                        case 0:
                            {
                                if (!actuatorType.Equals("XTE"))
                                {
                                    if (!actuatorType.Equals("IC3"))
                                    {
                                        xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36863;
                                        break;
                                    }
                                    else if (baseBoardVersion.CompareTo(new Version("9.44")) < 0)
                                    {
                                        xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36865;
                                        break;
                                    }
                                    else
                                    {
                                        xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36867;
                                        break;
                                    }
                                }
                                else if (baseBoardVersion.CompareTo(new Version("9.44")) < 0)
                                {
                                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36864;
                                    break;
                                }
                                else
                                {
                                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36866;
                                    break;
                                }
                            }
                        // Code 1 ignores the actuator type and depends only on the board revision.
                        case 1:
                            {
                                if (baseBoardVersion.CompareTo(new Version("9.44")) < 0)
                                {
                                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36870;
                                    break;
                                }
                                else
                                {
                                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36871;
                                    break;
                                }
                            }
                        // Code 3 likewise uses only the board revision: 36868 below 9.44,
                        // otherwise 36869.
                        case 3:
                            {
                                if (baseBoardVersion.CompareTo(new Version("9.44")) < 0)
                                {
                                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36868;
                                    break;
                                }
                                else
                                {
                                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36869;
                                    break;
                                }
                            }
                        // Codes 2 and 4 share the non-"XTE" half of case 0. "IC3" splits on the
                        // board revision and anything else gives 36863.
                        case 2:
                        case 4:
                            {
                                if (!actuatorType.Equals("IC3"))
                                {
                                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36863;
                                    break;
                                }
                                else if (baseBoardVersion.CompareTo(new Version("9.44")) < 0)
                                {
                                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36865;
                                    break;
                                }
                                else
                                {
                                    xTERS232DeviceIdentity.DeviceCode = xTERS232DeviceIdentity.SoftwareRevision = 36867;
                                    break;
                                }
                            }
                    }
                    // GetDeviceInformation can rewrite DeviceCode, so GetTagItem below sees the
                    // code after that lookup.
                    DeviceInformationDefinition deviceInformation = this.GetDeviceInformation(xTERS232DeviceIdentity);
                    if (deviceInformation != null)
                    {
                        xTERS232DeviceIdentity.DeviceModel = deviceInformation.Name;
                        xTERS232DeviceIdentity.IsSupported = true;
                    }
                    else
                    {
                        // The model becomes "Unknown" rather than empty, so an unsupported device
                        // whose reads succeeded still passes the check before AddDeviceList. It is
                        // added with IsSupported false, and its "Unknown" tag may be replaced
                        // below.
                        xTERS232DeviceIdentity.DeviceModel = xTERS232DeviceIdentity.DeviceTag = "Unknown";
                        xTERS232DeviceIdentity.IsSupported = false;
                        Log.Error(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), string.Format("Device found. DeviceInformationDefinition is not defined in the DeviceRegistry.", new object[0]));
                    }
                    Item tagItem = this.GetTagItem(xTERS232DeviceIdentity);
                    ItemValueResult tagResult = null;
                    // A blank item name means no tag read is done; the tag is synthesized from the
                    // model and address instead.
                    if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                    {
                        xTERS232DeviceIdentity.DeviceTag = this.GetDeviceTag(xTERS232DeviceIdentity);
                    }
                    else
                    {
                        operationContext.NumberOfRetry = 3;
                        DiagnosticInfo diagnosticInfo;
                        statusCode = this._DataSource.Read(operationContext, tagItem, out tagResult, out diagnosticInfo);
                        // A stop request made during the tag read wins: the tag result is
                        // discarded and DeviceList is left unchanged.
                        if (this._IsStop)
                        {
                            this.IsInProgres = false;
                            Log.Info(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), string.Format("Polling is stopped for port {0}", this.ConnectionProperties["PORT"]));
                            return;
                        }
                        if (!StatusCode.IsGood(statusCode) || tagResult == null || tagResult.Value == null || tagResult.Value.ToString().Trim() == string.Empty)
                        {
                            // A failed tag read is turned into a default tag only when the status
                            // is an error. The status is then reset to Good so the device is still
                            // added. A status that neither IsGood nor IsError accepts leaves the
                            // tag unset and stays not good, so the device is not added.
                            if (!StatusCode.IsGood(statusCode) || string.IsNullOrEmpty(xTERS232DeviceIdentity.DeviceModel))
                            {
                                if (StatusCode.IsError(statusCode))
                                {
                                    xTERS232DeviceIdentity.DeviceTag = this.GetDeviceTag(xTERS232DeviceIdentity);
                                    statusCode = StatusCode.Good;
                                    Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), "Error while reading the Tag object. Hence applied default Tag name to device");
                                }
                            }
                            else
                            {
                                // The read succeeded but returned a blank value and a model is
                                // known, so the synthesized tag is used.
                                xTERS232DeviceIdentity.DeviceTag = this.GetDeviceTag(xTERS232DeviceIdentity);
                            }
                        }
                        else
                        {
                            // The tag is trimmed, then control characters 0x01 to 0x1F are
                            // replaced with underscores. For example, "TAG\tA " becomes "TAG_A".
                            xTERS232DeviceIdentity.DeviceTag = Regex.Replace(tagResult.Value.ToString().Trim(), "[\x01-\x1F]", "_");
                        }
                    }
                    if (xTERS232DeviceIdentity.IsSupported)
                    {
                        // The raw board revision string, not the parsed Version, is stored.
                        // Unsupported devices leave the parameter set version unassigned.
                        xTERS232DeviceIdentity.ParameterSetVersion = Convert.ToString(baseBoardRevisionResult.Value);
                    }
                }
            }
            // The first existing entry with the same connection type is removed on every pass that
            // gets this far. This includes failed passes, so a device that stops answering drops
            // out of the list.
            if (this.DeviceList != null && (
                from D in base.DeviceList
                where D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]
                select D).FirstOrDefault<DeviceIdentity>() != null)
            {
                DeviceIdentity deviceIdentity = (
                    from D in base.DeviceList
                    where D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]
                    select D).FirstOrDefault<DeviceIdentity>();
                base.DeviceList.Remove(deviceIdentity);
            }
            // Only a good final status together with a non-empty model publishes the identity. A
            // status reset to Good after a tag error also qualifies.
            if (StatusCode.IsGood(statusCode) && !string.IsNullOrEmpty(xTERS232DeviceIdentity.DeviceModel))
            {
                this.AddDeviceList(xTERS232DeviceIdentity);
                Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), string.Format("Device found and Device Model is {0}", xTERS232DeviceIdentity.DeviceModel));
            }
            // Disconnects after every pass that was not stopped.
            this._DataSource.Disconnect();
            this.IsInProgres = false;
        }

        /// <summary>
        /// Builds the fallback tag as model, underscore, address. A model "XTE3000" at address 5
        /// gives "XTE3000_5".
        /// </summary>
        private string GetDeviceTag(XTERS232DeviceIdentity deviceIdentity)
        {
            return string.Format("{0}{1}{2}",
                deviceIdentity.DeviceModel, "_", deviceIdentity.Address);
        }

        /// <summary>
        /// The model names listed here read "VA_XTERS232Tag" and every other model reads "VA_Tag".
        /// The return value is never null; an empty name tells PollDevice to skip the tag read.
        /// </summary>
        private Item GetTagItem(XTERS232DeviceIdentity deviceIdentity)
        {
            Item item = null;
            if (deviceIdentity.DeviceModel == "XTE3000" || deviceIdentity.DeviceModel == "ICON3000" || deviceIdentity.DeviceModel == "ICON2000" || deviceIdentity.DeviceModel == "EFS" || deviceIdentity.DeviceModel == "F01")
            {
                item = new Item("VA_XTERS232Tag");
            }
            else
            {
                item = new Item("VA_Tag");
            }
            // Device code 200 blanks the item name, so PollDevice synthesizes the tag for it
            // without reading.
            if (deviceIdentity.DeviceCode == 200)
            {
                item.Name = string.Empty;
            }
            return item;
        }

        /// <summary>
        /// Folds pairs of device codes onto one registry key each; the board-revision variants
        /// share a definition. Note that 36868/36869 use key "36869" while 36870/36871 use "36870".
        /// Codes not listed are looked up by their own decimal text.
        /// </summary>
        private DeviceInformationDefinition GetDeviceInformation(XTERS232DeviceIdentity deviceIdentity)
        {
            DeviceInformationDefinition deviceInformation = null;
            if (deviceIdentity.DeviceCode == 36864 || deviceIdentity.DeviceCode == 36866)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36864");
            }
            else if (deviceIdentity.DeviceCode == 36865 || deviceIdentity.DeviceCode == 36867)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36865");
            }
            else if (deviceIdentity.DeviceCode == 36863)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36863");
            }
            else if (deviceIdentity.DeviceCode == 36868 || deviceIdentity.DeviceCode == 36869)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36869");
            }
            else if (deviceIdentity.DeviceCode == 36870 || deviceIdentity.DeviceCode == 36871)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36870");
            }
            else
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.DeviceCode.ToString());
            }

            if (deviceInformation == null && deviceIdentity.DeviceCode == 0)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("0");
                deviceIdentity.DeviceCode = 36864;
            }
            return deviceInformation;
        }

        /// <summary>
        /// Sets the flag that PollDevice checks. A pass already between those checks still runs its
        /// current read before stopping.
        /// </summary>
        public override void Stop()
        {
            this._IsStop = true;
            this.IsInProgres = false;
        }

        /// <summary>
        /// Removes every entry whose Port equals the given string, using exact, case-sensitive
        /// comparison. Does nothing for a null or empty list.
        /// </summary>
        public override void RemoveDevices(string port)
        {
            if (base.DeviceList == null ||
                base.DeviceList.Count <= 0)
            {
                return;
            }
            // Walks the list backwards, so removing an entry never shifts an index that has not
            // been visited yet.
            for (int i = base.DeviceList.Count - 1; i >= 0; i--)
            {
                DeviceIdentity deviceIdentity = base.DeviceList[i];
                if (deviceIdentity != null && deviceIdentity.Port.Equals(port))
                {
                    DeviceList.Remove(deviceIdentity);
                }
            }
        }        
    }
}

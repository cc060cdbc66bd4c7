/*
 * Implements the HART-specific part of a device DTM on top of DeviceDTMBase. It builds FDT XML
 * requests (connect, disconnect, channel data, parameters, device identification) by loading
 * packaged XML resources and filling in the current instance values, and it parses the matching
 * responses. A successful connect response stores _CommunicationReference and starts a
 * HartTransactionManager; disconnect and ExecuteCommand depend on both. HandleInitializeChannel
 * fills _ChannelsDictionary and _ChannelConfiguration, which the channel-data and parameter
 * handlers later read. The advanced HART settings start with constructor defaults, are persisted
 * by WriteToStream and ReadFromStream using the same key order, and are exchanged with
 * HartDTMParameter only when the protocol is not plain HART.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DTM;
using SOLRELIO.DTMDevice;
using SOLRELIO.Network;
using SOLRELIO.Util;
using Jigfdt.Fdt100;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SOLRELIO.HartDTM
{
   /// <summary>
   /// Device DTM base for HART devices. Subclasses supply the device type ID and ActiveX prog ID,
   /// and this class supplies the request building, response handling, channel creation and
   /// persistence that the overrides below plug into the base class.
   /// </summary>
   public class HartDeviceDTMBase : DeviceDTMBase
   {
      #region Fields(Private and Protected)

      /// <summary>
      /// Three integer address values that this class only writes and reads in WriteToStream and
      /// ReadFromStream, under the keys "Address1" to "Address3".
      /// </summary>
      private int _Address1;
      private int _Address2;
      private int _Address3;

      /// <summary>
      /// Advanced parameters, all kept as strings. They are filled from the constructor defaults or
      /// from persistence. HandleGetParameters copies them out, and HandleSetParameters copies them
      /// back in, only when _ProtocolID is not the plain HART description.
      /// </summary>
      private string _HartVersion = string.Empty;
      private string _PollingAddressRange = string.Empty;
      private string _ShortTag = string.Empty;
      private string _LongTag = string.Empty;
      private string _AddressingMode = string.Empty;
      private string _IPAddress = string.Empty;
      private string _Port = string.Empty;
      private string _IpProtocolVersion = string.Empty;
      private string _NetworkID = string.Empty;
      private string _LongAddressByte1 = string.Empty;
      private string _LongAddressByte2 = string.Empty;
      private string _LongAddressByte3 = string.Empty;
      private string _LongAddressByte4 = string.Empty;
      private string _LongAddressByte5 = string.Empty;
      private string _ActiveProtocolID = string.Empty;

      #endregion

      #region Constructor

      /// <summary>
      /// Passes both IDs to the base class, sets the HART application domain and protocol, and
      /// seeds every advanced parameter so that a new instance can be persisted and reported before
      /// any parameter document has been set.
      /// </summary>
      public HartDeviceDTMBase(string dtmDevTypeID, string activeXProgID)
         : base(dtmDevTypeID, activeXProgID)
      {
         // Used as the semantic application domain in HandleGetChannelData and when exported
         // variables are added in HandleGetParameters.
         _ApplicationDomain = "FDT_HART";
         // The protocol starts as plain HART. PrepareConnectionRequest and HandleGetParameters
         // branch on this value, so the wireless request paths and the extension-data paths are
         // taken only after something else changes it.
         _ProtocolID = EnumUtility.GetEnumDescription(Protocols.HART);

         //Intialize the default values for advanced parameters
         _HartVersion = "7";
         // Default advanced values, kept as strings because the persist manager and
         // HartDTMParameter exchange them as text.
         _PollingAddressRange = "1";
         _ShortTag = "shortTag";
         _LongTag = "longTag";
         _AddressingMode = "0";
         _IPAddress = "0.0.0.0";
         _Port = "0";
         _IpProtocolVersion = "0";
         _NetworkID = "1000";
         _LongAddressByte1 = "10";
         _LongAddressByte2 = "11";
         _LongAddressByte3 = "12";
         _LongAddressByte4 = "13";
         _LongAddressByte5 = "14";
         _ActiveProtocolID = "0";
      }
      #endregion

      #region Private Methods

      /// <summary>
      /// Builds new channels from a default channel module list. For each module it adds a
      /// persistent module definition to _ChannelConfiguration, and for each channel in the
      /// module's option it creates a channel object in _ChannelsDictionary together with a
      /// persistent channel definition. Modules, options or channels that cannot be resolved are
      /// logged and skipped, so the result may be partial.
      /// </summary>
      private void CreateChannels(List<DTMModuleDefinition> channelModules)
      {
         // A null list is logged and nothing is created. Nothing is added to _ChannelConfiguration
         // or _ChannelsDictionary.
         if (channelModules == null)
         {
            Log.Error("HARTDeviceDTMBase::CreateChannels: Channel module definition list is null.");
            return;
         }

         //Load Channel Module Definition File
         var channelModuleDefinition = new ChannelModuleConfiguration();
         string xmlResourcename = GetResourcePath("GetChannelModuleDefinition");
         // The channel module definition is read from a subfolder of "DTM". The relative path that
         // GetResourcePath returns is appended to that subfolder.
         xmlResourcename = "DTM\\036D1498-387B-11D4-86E1-00E0987270B9\\" + xmlResourcename;

         // If the definition file fails to load, no modules or channels are created at all.
         if (channelModuleDefinition.Load(xmlResourcename) == false)
         {
            Log.Error("HartDeviceDTMBase::CreateChannels: ChannelModuleDefinition is not defined");
            return;
         }

         // Input and output channels each have their own running bit offset, and both offsets
         // carry on across modules. The channel number is one counter shared by input and output
         // channels across every module, so numbers run 0, 1, 2 and so on in creation order.
         int inputChannelBitPosition = 0;
         int outputChannelBitPosition = 0;
         int channelNumber = 0;

         foreach (var pTypeInfo in channelModules)
         {
            if (pTypeInfo == null)
               continue;

            var moduleTypeCfgElement = channelModuleDefinition.GetChannelModuleDefinition(pTypeInfo.Name);
            if (moduleTypeCfgElement == null)
            {
               Log.Error(string.Format("HartDeviceDTMBase::CreateChannels: Unable to find the module configuration item = {0}",
                  pTypeInfo.Name));
               continue;
            }

            var moduleOptionCfgElement = moduleTypeCfgElement.GetElement(pTypeInfo.OptionalName);
            if (moduleOptionCfgElement == null || moduleOptionCfgElement.Children == null)
            {
               Log.Error(string.Format("HartDeviceDTMBase::CreateChannels: Unable to find the option configuration item = {0} ",
                  pTypeInfo.OptionalName));
               continue;
            }

            //Create a persist Module Definition items
            var module = new DTMPersistantModuleDefinition
                                        {
                                           Name = pTypeInfo.Name,
                                           OptionalName = pTypeInfo.OptionalName
                                        };
            // The module is registered before its channels are resolved. A module whose channels
            // all fail to resolve still appears in the configuration, with no channels.
            _ChannelConfiguration.AddModule(module);

            foreach (ConfigurationElement chCfgElement in moduleOptionCfgElement.Children)
            {

               var channelId = chCfgElement as ConfigurationElement;
               if (channelId == null)
                  continue;

               // Only HART channel definitions are accepted. A definition of any other type
               // becomes null through the cast and is skipped, the same way as a missing one.
               var cfgElement = channelModuleDefinition.GetChannelDefinitions(channelId.Name) as HartChannelDefinition;
               if (cfgElement == null)
               {
                  Log.Error(string.Format("HartDeviceDTMBase::CreateChannels: Unable to find the Channel definition for the  channel = {0} ",
                     channelId.Name));
                  continue;
               }

               // The channel object is created and registered before its persistent definition is
               // built. Dictionary.Add throws if a name is already present, so channel names must
               // be unique across all modules created in one call.
               var tempExternalChannel = new GenricFDTDTMChannel();
               tempExternalChannel.Init(cfgElement.Name, _GenericDtm);
               _ChannelsDictionary.Add(cfgElement.Name, tempExternalChannel);

               //Update the persist configuration
               var channelDef = new DTMPersistantChannelDefinition
                                         {
                                            Name = cfgElement.Name,
                                            DataType = cfgElement.DataType,
                                            ChannelType = cfgElement.ChannelType,
                                            Label = GetLocalizedString(cfgElement.Label),
                                            CommandNumber = cfgElement.CommandNumber,
                                            BitLength = cfgElement.BitLength,
                                            Api = cfgElement.Api,
                                            Protected = cfgElement.Protected,
                                         };

               // The comparison is exact and case-sensitive. Any channel type other than "input"
               // is counted against the output offset.
               if (cfgElement.ChannelType == "input")
               {
                  // The absolute bit position is the running offset plus the channel's own bit
                  // position, and the offset then grows by the channel's whole byte count. For
                  // example, an input channel with ByteCount 2 and BitPosition 0 gets position 0
                  // and moves the offset to 16. The next input channel, with BitPosition 3, then
                  // gets 16 + 3 = 19.
                  channelDef.BitPosition = inputChannelBitPosition + cfgElement.BitPosition;
                  inputChannelBitPosition = inputChannelBitPosition + (cfgElement.ByteCount * 8);
               }
               else
               {
                  channelDef.BitPosition = outputChannelBitPosition + cfgElement.BitPosition;
                  outputChannelBitPosition = outputChannelBitPosition + (cfgElement.ByteCount * 8);
               }

               channelDef.ChannelNumber = channelNumber;
               channelNumber += 1;

               module.AddChannel(channelDef);
            }
         }
      }

      /// <summary>
      /// Recreates channel objects from modules that were restored from persistence. It only fills
      /// _ChannelsDictionary, because the persistent module and channel definitions already live in
      /// _ChannelConfiguration.
      /// </summary>
      private void CreateChannels(List<DTMPersistantModuleDefinition> modules)
      {
         foreach (var module in modules)
         {
            if (module == null)
               continue;

            // A module with no channel list is logged. The loop below then runs over that module's
            // FDTDTMChannels list.
            if ((module.FDTDTMChannels == null) || (module.FDTDTMChannels.Count <= 0))
            {
               Log.Error(string.Format("HARTDeviceDTMBase::CreateChannels: Unable to find the Channel definition for the  option configuration item = {0}",
                  module.OptionalName));
            }

            foreach (var persisChannelDef in module.FDTDTMChannels)
            {
               if (persisChannelDef == null)
                  continue;

               // Each persisted channel name becomes a key in _ChannelsDictionary, so duplicate
               // names across modules make Dictionary.Add throw.
               var channel = new GenricFDTDTMChannel();
               channel.Init(persisChannelDef.Name, _GenericDtm);
               _ChannelsDictionary.Add(persisChannelDef.Name, channel);
            }
         }
      }
      #endregion

      #region Overridables(Protected)

      #region DTM processing Overridables

      /// <summary>
      /// Chooses the request format from _ProtocolID, comparing case-insensitively against the
      /// wireless protocol description. Any other protocol gets the simple request. An empty result
      /// means no request could be built.
      /// </summary>
      public override string PrepareConnectionRequest()
      {
         string ret = string.Empty;
         if (_ProtocolID.ToLower().ToString() == EnumUtility.GetEnumDescription(Protocols.HART_Wireless).ToLower().ToString())
         {
            ret = PrepareExtendedConnectRequest();
         }
         else
         {
            ret = PrepareSimpleConnectRequest();
         }
         return ret;
      }

      /// <summary>
      /// Loads the connect request template from the package and fills in the device tag and short
      /// address. It returns an empty string if the resource is not defined or fails to load.
      /// </summary>
      private string PrepareSimpleConnectRequest()
      {
         string connectRequestXML = string.Empty;
         // GetResourcePath maps a logical resource name to a package-relative file name. An empty
         // result means the package does not define the resource.
         string resName = GetResourcePath("GetConnectionRequest");//Resourcename"GetConnectionRequest"
         if (string.IsNullOrEmpty(resName))
         {
            Log.Error(string.Format("HartDeviceDTMBase::PrepareSimpleConnectRequest: connect request xml resource {0} is not defined in the pacakge", "GetConnectionRequest"));
            return connectRequestXML;
         }

         var connectRequest = new ConnectRequest(_FrameSchemaPath);
         // Request templates are addressed under the same package subfolder as the other HART
         // resources in this class. Unlike the channel definition, there is no leading "DTM"
         // folder.
         string xmlPath = "036D1498-387B-11D4-86E1-00E0987270B9\\" + resName;
         if (connectRequest.LoadFromFile(xmlPath) == false)
         {
            Log.Error(string.Format("HartDeviceDTMBase::PrepareSimpleConnectRequest: Failed to load Connection Request xml resource {0} from the package", resName));
            return connectRequestXML;
         }

         //Populate the dynamic values.
         connectRequest.SetTag(_DeviceTag);
         // _DeviceTag and _BusAddress come from persistence or from the last successful
         // HandleSetParameters. Changes made there only show up in connect requests built
         // afterwards.
         connectRequest.SetShortAddress(_BusAddress);


         //Build the Connection Request Xml
         connectRequestXML = connectRequest.Build();
         Log.Debug(string.Format("HartDeviceDTMBase::PrepareConnectionRequest: Returning Connect Request xml = {0}", connectRequestXML));
         return connectRequestXML;
      }

      private string PrepareExtendedConnectRequest()
      {
         return string.Empty;
      }

      /// <summary>
      /// Builds the disconnect request for the current connection. Without the communication
      /// reference stored by HandleConnectResponse, it returns an empty string and no request is
      /// sent.
      /// </summary>
      protected override string PrepareDisconnectRequest()
      {
         string disconnectRequestXML = string.Empty;
         if (string.IsNullOrEmpty(_CommunicationReference))
         {
            Log.Error("HartDeviceDTMBase::PrepareDisconnectRequest: Communication Reference is NULL. Disconnect not possible.Returning empty xml. ");
            return disconnectRequestXML;
         }

         string resName = GetResourcePath("GetDisconnectRequest");
         if (string.IsNullOrEmpty(resName))
            Log.Error(string.Format("HartDeviceDTMBase::PrepareDisconnectRequest: Disconnect request xml resource {0} is not defined in the pacakge",
               "GetDisconnectRequest"));

         // The template is loaded from the same package subfolder as the connect request.
         var disconnectRequest = new DisconnectRequest(_FrameSchemaPath);
         string xmlPath = "036D1498-387B-11D4-86E1-00E0987270B9\\" + resName;
         if (disconnectRequest.LoadFromFile(xmlPath) == false)
         {
            Log.Error(string.Format("HartDeviceDTMBase::PrepareDisconnectRequest: Failed to load DisConnect Request xml resource {0} from the package", resName));
            return disconnectRequestXML;
         }

         // The reference must match the one that HandleDisconnectResponse later compares against,
         // or that response will not release the transaction manager.
         disconnectRequest.SetCommunicationReference(_CommunicationReference);

         disconnectRequestXML = disconnectRequest.Build();
         Log.Debug(string.Format("HartDeviceDTMBase::PrepareDisconnectRequest: Disconnect Request - disconnectRequestXML => {0}", disconnectRequestXML));

         return disconnectRequestXML;
      }

      /// <summary>
      /// Answers a frame's request for one channel's description. The channel must exist in
      /// _ChannelConfiguration. For a protocol the DTM does not support, only a basic channel
      /// parameter document with vendor data, label and name is returned. Otherwise a full channel
      /// parameter document is built, in a format chosen by the FDT version. Any failure returns an
      /// empty string.
      /// </summary>
      public override string HandleGetChannelData(string parameterPath, string protocolId, string channelID)
      {

         var getChannelDataResponse = string.Empty;

         var channelDefinition = _ChannelConfiguration.GetChannel(channelID);
         if (channelDefinition == null)
         {
            Log.Error("HartDeviceDTMBase::HandleGetChannelData: channelDefinition pointer is NUll");
            return getChannelDataResponse;
         }

         // IsFdtDeviceTypeSupported decides between the basic and the full document for the
         // protocol the frame asked about.
         if (!IsFdtDeviceTypeSupported(protocolId))
         {
            var basicparam = new BasicChannelParameter(_FrameSchemaPath);

            var xmlName = GetResourcePath("GetBasicChannelParameter");//Resourcename"GetBasicChannelParameter"
            // The basic channel parameter lies in the HART protocol folder.
            xmlName = "036D1498-387B-11D4-86E1-00E0987270B9\\" + xmlName;

            if (string.IsNullOrEmpty(xmlName))
            {
               Log.Error(string.Format("HartDeviceDTMBase::HandleGetChannelData: BasicChannelParameter Xml resource {0} is not defined in the package", "GetBasicChannelParameter"));
            }

            if (basicparam.LoadFromFile(xmlName) == false)
            {
               Log.Error(string.Format("HartDeviceDTMBase::HandleGetChannelData: Failed to load BasicChannelParameter xml resource {0} from package", xmlName));
               return getChannelDataResponse;
            }
            basicparam.SetVendorInformation(_DtmInfo.Name, _DtmInfo.VendorName, _DtmInfo.Version, _DtmInfo.Date);
            basicparam.SetBasicChannel(channelDefinition.Label, channelDefinition.Name);
            getChannelDataResponse = basicparam.Build();
            return getChannelDataResponse;
         }

         string channelParameter = string.Empty;

         // FDT 1.0 frames get the "1_2" variant of the channel parameter template. Every other
         // version gets the standard one. HandleGetParameters makes the same choice.
         if (_FdtReleaseVersion != FDTVersion.FDT100)
         {
            channelParameter = GetResourcePath("GetChannelParameter");
         }
         else
         {
            channelParameter = GetResourcePath("GetChannelParameter1_2");
         }//Resourcename"GetChannelParameter" Resourcename"GetChannelParameter1_2"

         channelParameter = "036D1498-387B-11D4-86E1-00E0987270B9\\" + channelParameter;

         ChannelParameters parameters = new ChannelParameters(_FrameSchemaPath);

         if (parameters.LoadFromFile(channelParameter) == false)
         {
            Log.Error(string.Format("HartDeviceDTMBase::HandleGetChannelData: Failed to load ChannelParameter xml resource {0} from the package", channelParameter));
            return getChannelDataResponse;
         }

         //Populate the channel information
         parameters.SetVendorInformation(_DtmInfo.Name, _DtmInfo.VendorName, _DtmInfo.Version, _DtmInfo.Date);
         // The bit length passed to the frame is the definition's BitLength multiplied by 8, so a
         // BitLength of 4 is sent as 32.
         parameters.SetFDTChannel(channelDefinition.Label, channelDefinition.Name, channelDefinition.Protected, channelDefinition.DataType, channelDefinition.BitLength * 8, channelDefinition.ChannelType);

         // Semantic information, meaning the application domain plus the channel ID, is added only
         // for frames newer than FDT 1.0.
         if (_FdtReleaseVersion != FDTVersion.FDT100)
         {
            parameters.SetSemanticInformation(_ApplicationDomain, channelID);
         }

         // A read command is attached only to channels whose Operation is "read". It carries the
         // channel's command number and a list that holds just the channel's own name.
         if (channelDefinition != null && channelDefinition.Operation == "read")
         {
            List<string> readvariable = new List<string>();
            var channel = _ChannelConfiguration.GetChannel(channelID);
            if (channel != null)
               readvariable.Add(channel.Name);
            else
               Log.Error(string.Format("HartDeviceDTMBase::HandleGetChannelData: Failed to add channel {0},fdtDtmChannel pointer is Null", channel));
            parameters.SetReadCommand(channelDefinition.CommandNumber, readvariable);
         }

         getChannelDataResponse = parameters.Build();
         return getChannelDataResponse;
      }

      /// <summary>
      /// Applies a channel parameter document sent by the frame. The only value taken from it is
      /// the protected-by-channel-assignment flag, which is stored on the channel definition. It
      /// returns false if the protocol is unsupported, the XML does not load, or the channel is
      /// unknown.
      /// </summary>
      public override bool HandleSetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML)
      {
         bool bret = false;

         if (!IsFdtDeviceTypeSupported(protocolId))
         {
            Log.Error(string.Format("HartDeviceDTMBase::HandleSetChannelData: Returning false since DTM not support given protocol id = {0}", protocolId));
            return bret;
         }

         var channelParameters = new ChannelParameters(_FrameSchemaPath);
         if (channelParameters.LoadXml(channelParamXML) == false)
         {
            Log.Error(string.Format("HartDeviceDTMBase::HandleSetChannelData: Failed to load the ChannelParameters Xml resource {0} from package", channelParamXML));
            return bret;
         }

         // The flag is read from the document before the channel lookup. If the channel is
         // unknown, the value is simply discarded.
         var protectedby = channelParameters.GetProtectedByChannelAssignment();
         var channelDefinition = _ChannelConfiguration.GetChannel(channelName);

         if (channelDefinition == null)
         {
            Log.Error("HartDeviceDTMBase::HandleSetChannelData: Failed to get Channel Configuration, channel pointer is NULL");
            return bret;
         }
         //Since SetChannelData is being used to control whether the channel is protected or not we will update the configuration.
         //This will be used later during Intialization by FDT.
         channelDefinition.Protected = protectedby;

         // True means only that the Protected flag was updated. Nothing is persisted here.
         bret = true;
         return bret;
      }

      /// <summary>
      /// Parses the frame's response to a connect request. On a communication error it reports a
      /// combined message to the frame and returns false. On success it stores the communication
      /// reference and starts a fresh transaction manager, which ExecuteCommand needs.
      /// </summary>
      protected override bool HandleConnectResponse(string responseXml)
      {
         bool bret = false;

         var connectResponse = new ConnectResponse(_FrameSchemaPath);
         if (connectResponse.LoadXml(responseXml) == false)
         {
            Log.Error(string.Format("HartDeviceDTMBase::HandleConnectResponse: Failed to load the Connect response xml resource {0}", responseXml));
            return bret;
         }

         // Tag and descriptor are appended only when present. For example, an error string "E",
         // tag "T1" and empty descriptor produce "...Error String = E, Error Tag = T1".
         if (connectResponse.IsErrorResponse() == true)
         {
            // Communication error occurred. Report this to the user and do not close the dialogue.
            Log.Debug("HartDeviceDTMBase::HandleConnectResponse: ComError TRUE");

            string errString = connectResponse.GetCommunicationErrorString();
            string errTag = connectResponse.GetCommunicationErrorTag();
            string errDescr = connectResponse.GetCommunicationErrorDescriptor();
            string errMsg = string.Format("Could not connect to the device. Please verify the network and wire setup.\r\nError String = {0}",
               errString);
            if (string.IsNullOrEmpty(errTag) == false)
            {
               errMsg += ", Error Tag = " + errTag;
            }

            if (string.IsNullOrEmpty(errDescr) == false)
            {
               errMsg += ", Error description = " + errDescr;
            }
            Log.Error(string.Format("HartDeviceDTMBase::HandleConnectResponse: Connect request failed {0} ", errMsg));
            ReportErrorToFrame(errMsg);
         }
         else
         {
            // An empty reference counts as a failed connect, even though the response reported no
            // error. In that case no transaction manager is started.
            _CommunicationReference = connectResponse.GetCommunicationReference();
            if (string.IsNullOrEmpty(_CommunicationReference))
            {
               Log.Error("HartDeviceDTMBase::HandleConnectResponse: Failed to get the FDT connect response, CommunicationReference pointer is Null");
               return bret;
            }
            // A new manager is created on every successful connect. It is started with the
            // communication reference, the schema path and the database configuration, so those
            // must already be set when the response arrives.
            _TransactionManager = new HartTransactionManager(_GIT);

            _TransactionManager.Start(_CommunicationReference, _FrameSchemaPath, _DataBaseConfiguration);
            bret = true;
         }
         return bret;
      }

      /// <summary>
      /// Parses the frame's response to a disconnect request. It returns true and disposes the
      /// transaction manager only when the response carries no error and names the same
      /// communication reference as the current connection. In every other case the connection
      /// state is left as it was.
      /// </summary>
      protected override bool HandleDisconnectResponse(string response)
      {
         var disConnectResponse = new DisconnectResponse(_FrameSchemaPath);
         if (disConnectResponse.LoadXml(response) == false)
         {
            Log.Error(string.Format("HartDeviceDTMBase::HandleDisconnectResponse: Failed to load the DisconnectResponse xml resource {0}", response));
            return false;
         }

         // A non-empty error string is reported to the frame, and the transaction manager stays in
         // place.
         var errString = disConnectResponse.GetCommunicationError();
         if (string.IsNullOrEmpty(errString) == false)
         {
            string validationMsg = string.Format("Could not disconnect the device. \r\n Error String = {0}", errString);

            ReportErrorToFrame(validationMsg);
            return false;
         }

         var communicationRef = disConnectResponse.GetCommunicationReference();

         // The comparison is exact. A response for another or an older connection returns false
         // without disposing anything.
         if ((string.IsNullOrEmpty(communicationRef) == false) && (_CommunicationReference == communicationRef))// Check for connetion  communication ref
         {
            DisposeTransactionManager();
            return true;
         }
         return false;
      }

      /// <summary>
      /// Builds the DTM parameter document that the frame requests. It fills a HartDTMParameter
      /// with storage and data state, identification, address, tag, languages, bus categories,
      /// version information, one reference per configured channel and the exported variables. For
      /// protocols other than plain HART it also adds the advanced HART values. It returns an empty
      /// string when there is no offline device, the template fails to load, or _DtmInfo is null.
      /// </summary>
      protected override string HandleGetParameters(string parameterPath)
      {
         string dtmParameter = string.Empty;
         string xml;

         // FDT 1.0 frames get the "1_2" template. Newer frames get the standard one.
         if (_FdtReleaseVersion != FDTVersion.FDT100)
            xml = GetResourcePath("GetDTMParameterInstance");
         else //Resource Name "GetDTMParameterInstance" or "GetDTMParameterInstance1_2"
         {
            xml = GetResourcePath("GetDTMParameterInstance1_2");
         }


         // The parameter object is built from the offline device's configuration, so nothing can
         // be produced without an offline device.
         if (_OfflineDevice == null)
         {
            return dtmParameter;
         }

         xml = "036D1498-387B-11D4-86E1-00E0987270B9\\" + xml;

         var fdtParameter = new HartDTMParameter(_FrameSchemaPath, _FdtReleaseVersion, _OfflineDevice.FDADeviceConfiguration);
         if (fdtParameter.LoadFromFile(xml) == false)
         {
            Log.Error(string.Format("HARTDeviceDTMBase::HandleGetParameters: Failed to load the HARTDTMParameter Frame Schema {0}, rootFDTNode is NULL", xml));
            return dtmParameter;
         }

         if (_DtmInfo == null)
         {
            Log.Error(string.Format("HARTDeviceDTMBase::HandleGetParameters: Failed to load {0}, _DtmInfo is null", xml));
            return dtmParameter;
         }
         // _DtmStorageState and _DtmDataState are the values that HandleSetParameters sets to
         // "transient" and ValidModified.
         fdtParameter.DTMStorageState = _DtmStorageState;
         fdtParameter.DataSetState = _DtmDataState;
         fdtParameter.ManufacturerId = _DtmInfo.ManufacturerID;
         fdtParameter.DeviceTypeID = _DtmInfo.DeviceTypeID;
         fdtParameter.ClassificationID = _DtmInfo.ClassificationID;
         fdtParameter.SetSlaveAddress(_BusAddress);
         fdtParameter.DeviceTag = _DeviceTag;
         fdtParameter.AddSupportedLanguages(_SupportedLanguages);

         // The modified-in-device flag and the DTM device type ID and version are included only
         // for frames newer than FDT 1.0.
         if (_FdtReleaseVersion != FDTVersion.FDT100)
         {
            fdtParameter.ModifiedInDevice = _DataModifiedInDevice;
            fdtParameter.DtmDevTypeID = _DtmDevTypeID;
            fdtParameter.DtmDevTypeIDVersion = _DtmDevTypeIDVersion;
         }
         fdtParameter.AddBusCategory(_DtmInfo.SupportedProtocols);
         fdtParameter.SetVersionInformation(_DtmInfo.Name, _DtmInfo.VendorName, _DtmInfo.Version, _DtmInfo.Date, _DtmInfo.Descriptor);
         // Each channel in the configuration becomes one channel reference. Newer frames get the
         // protocol and a "processValue" usage, while FDT 1.0 frames get the name only.
         foreach (var channel in _ChannelConfiguration.GetAllChannels())
         {
            if (_FdtReleaseVersion != FDTVersion.FDT100)
            {
               fdtParameter.AddChannelReference(channel.Name, _ProtocolID, "processValue");
            }
            else
            {

               fdtParameter.AddChannelReference1_2(channel.Name);
            }
         }

         // The exact, case-sensitive match with the plain HART description removes the HART
         // extension data from the document. Any other protocol ID refreshes the extended variable
         // list and writes every advanced field into it.
         if (_ProtocolID == EnumUtility.GetEnumDescription(Protocols.HART))
         {
            fdtParameter.RemoveHartExtensionData();
         }
         else
         {
            fdtParameter.UpdateHartExtendedVariableList();
            fdtParameter.HartVersion = _HartVersion;
            fdtParameter.PollingAddressRange = _PollingAddressRange;
            fdtParameter.ShortTag = _ShortTag;
            fdtParameter.LongTag = _LongTag;
            fdtParameter.AddressingMode = _AddressingMode;
            fdtParameter.IPAddress = _IPAddress;
            fdtParameter.Port = _Port;
            fdtParameter.IpProtocolVersion = _IpProtocolVersion;
            fdtParameter.NetworkID = _NetworkID;
            fdtParameter.LongAddressByte1 = _LongAddressByte1;
            fdtParameter.LongAddressByte2 = _LongAddressByte2;
            fdtParameter.LongAddressByte3 = _LongAddressByte3;
            fdtParameter.LongAddressByte4 = _LongAddressByte4;
            fdtParameter.LongAddressByte5 = _LongAddressByte5;
            fdtParameter.ActiveProtocolID = _ActiveProtocolID;
         }

         // Exported variables are added under the HART application domain.
         // IsUnknownParametersAreChanged later checks the same variables against the offline
         // device.
         AddExportedVariables(fdtParameter, _ApplicationDomain);
         dtmParameter = fdtParameter.Build();
         return dtmParameter;
      }

      /// <summary>
      /// Applies a parameter document from the frame. The steps run in this order: load the XML,
      /// take the slave address and the device tag, reject unknown exported variables, write
      /// exported variables to the offline database, copy advanced values for non-plain-HART
      /// protocols, then mark the data modified and request a save. Any failed step returns false
      /// and skips the steps after it.
      /// </summary>
      protected override bool HandleSetParameters(string parameterPath, string FdtXmlDocument)
      {
         var bret = false;

         //Device parameters can be updated in DEVICE window
         var parameters = new HartDTMParameter(_FrameSchemaPath, _FdtReleaseVersion, _OfflineDevice.FDADeviceConfiguration);
         // The document is parsed with the offline device's configuration, so an offline device
         // must be present when this runs.
         bret = parameters.LoadXml(FdtXmlDocument);
         if (bret == false)
         {
            Log.Error(string.Format("HARTDeviceDTMBase::HandleSetParameters: Failed to load FDT HartDTMParameter Xml resource {0}", FdtXmlDocument));
            return bret;
         }

         bret = false;

         // The bus address and device tag are stored on the instance before they are checked. A
         // document rejected at one of these checks still leaves the new value in the field.
         _BusAddress = parameters.GetSlaveAddress();
         if (_BusAddress == -1)
         {
            Log.Error(string.Format("HARTDeviceDTMBase::HandleSetParameters: Setting the BusAddress to (SlaveAddress) {0} and its not valid BusAddress ", _BusAddress));
            return bret;
         }
         _DeviceTag = parameters.DeviceTag;

         if (string.IsNullOrEmpty(_DeviceTag))
         {
            Log.Error(string.Format("HARTDeviceDTMBase::HandleSetParameters: Setting the _DeviceTag = {0} and _DeviceTag is empty", _DeviceTag));
            return bret;
         }

         // This check runs before anything is written to the offline database, so a document with
         // unknown variables changes nothing there.
         if (IsUnknownParametersAreChanged(parameters))
         {
            ReportErrorToFrame("Unknown Parameters are Changed");
            Log.Error("DeviceDTMBase::HandleSetParameters: Unknown parameters are changed.");
            return bret;
         }
         //Writes export variables to offline database
         WriteExportVariablesToOfflineDataBase(parameters);

         // Advanced values are copied back only when the protocol is not plain HART. This mirrors
         // HandleGetParameters, which adds them to the document only in that case.
         if (_ProtocolID != EnumUtility.GetEnumDescription(Protocols.HART))
         {
            parameters.UpdateHartExtendedVariableList();

            _HartVersion = parameters.HartVersion;
            _PollingAddressRange = parameters.PollingAddressRange;
            _ShortTag = parameters.ShortTag;
            _LongTag = parameters.LongTag;
            _AddressingMode = parameters.AddressingMode;
            _IPAddress = parameters.IPAddress;
            _IpProtocolVersion = parameters.IpProtocolVersion;
            _Port = parameters.Port;
            _NetworkID = parameters.NetworkID;
            _LongAddressByte1 = parameters.LongAddressByte1;
            _LongAddressByte2 = parameters.LongAddressByte2;
            _LongAddressByte3 = parameters.LongAddressByte3;
            _LongAddressByte4 = parameters.LongAddressByte4;
            _LongAddressByte5 = parameters.LongAddressByte5;
            _ActiveProtocolID = parameters.ActiveProtocolID;
         }
         // Marks the dataset as valid and modified and its storage as transient, then asks the
         // frame to save. This is why true is returned only after SaveRequest.
         _DtmDataState = DTMDataState.ValidModified;
         _DtmStorageState = "transient";
         SaveRequest();
         bret = true;
         return bret;
      }

      /// <summary>
      /// Returns the device identification document for the given protocol. The wireless protocol,
      /// compared case-insensitively, loads the wireless identification resource. Any other
      /// protocol loads the standard one. A parse failure is reported to the frame and yields an
      /// empty string.
      /// </summary>
      protected override string HandleDeviceIdentificationInformation(string request, string protocolId)
      {
         string deviceIdentificationInformation = string.Empty;
         string xmlToLoad = string.Empty;
         string frameschemaPath = string.Empty;

         if (protocolId.ToLower().ToString() == EnumUtility.GetEnumDescription(Protocols.HART_Wireless).ToLower().ToString())
         {
            xmlToLoad = GetResourcePath("GetWirelessDeviceIdentification");
            // The wireless folder path is the schema path followed directly by the upper-cased
            // wireless protocol description. string.Format inserts no separator between the two
            // parts.
            string wirelessPackagePath = string.Format("{0}{1}", _FrameSchemaPath, EnumUtility.GetEnumDescription(Protocols.HART_Wireless).ToUpper().ToString());
            // The wireless folder is created when it is missing. The schema path is handed to the
            // parser only in the branch where the folder already existed.
            if (!Directory.Exists(wirelessPackagePath))
            {

               Directory.CreateDirectory(wirelessPackagePath);
            }
            else
            {
               frameschemaPath = _FrameSchemaPath;
            }
         }
         else
         {
            xmlToLoad = GetResourcePath("GetDeviceIdentification");
            frameschemaPath = _FrameSchemaPath;
         }

         // The parser gets the protocol ID along with the schema path, and Build returns the
         // resulting XML.
         var deviceIdentification = new FdtXmlParser(frameschemaPath, protocolId);
         if (deviceIdentification.LoadFromFile(xmlToLoad) == false)
         {
            Log.Error(string.Format("HARTDeviceDTMBase::HandleDeviceIdentificationInformation: Parsing Failed for the Device Identification file {0}", xmlToLoad));
            ReportErrorToFrame("Error. Unable to get the Device Identification Information");
            return deviceIdentificationInformation;
         }

         deviceIdentificationInformation = deviceIdentification.Build();
         return deviceIdentificationInformation;
      }

      /// <summary>
      /// Creates channels for one of two start-up cases. DefaultChannel reads the default module
      /// list from the package and builds fresh channels and persistent definitions.
      /// PersistenceChannel rebuilds only the channel objects from modules that
      /// _ChannelConfiguration already holds after ReadFromStream. Both paths log and return
      /// without channels on any missing input.
      /// </summary>
      protected override void HandleInitializeChannel(ChannelType type)
      {
         Log.EnterBlockMessage("Entering : HARTDeviceDTMBase::HandleInitializeChannel");

         //Create channels based on the channel type
         if (type == ChannelType.DefaultChannel)
         {
            var defaultChannelcfg = new DefaultChannelConfiguration();
            string xmlPath = GetResourcePath("GetDefaultChannelConfiguration");//Resourcename"GetDefaultChannelConfiguration"
            // The default channel configuration sits directly under the "DTM" folder, unlike the
            // channel module definition read in CreateChannels, which sits one subfolder deeper.
            xmlPath = "DTM\\" + xmlPath;
            if (defaultChannelcfg.Load(xmlPath) == true)
            {
               var channelModules = defaultChannelcfg.GetChannelModules();
               if (channelModules != null)
               {
                  CreateChannels(channelModules);
               }
               else
               {
                  Log.Error("HARTDeviceDTMBase::HandleInitializeChannel: DefaultChannelConfiguration is not defined for the DTM.");
               }
            }
            else
            {
               Log.Error(string.Format("HARTDeviceDTMBase::HandleInitializeChannel: Failed to load Default Channel Config File from the Path {0}", xmlPath));
            }
         }
         else if (type == ChannelType.PersistenceChannel)
         {
            // With no persisted modules there is nothing to rebuild. The method returns early
            // here.
            if (_ChannelConfiguration == null || _ChannelConfiguration.FDTDTMModules == null || (_ChannelConfiguration.FDTDTMModules.Count <= 0))
            {
               Log.Error("HARTDeviceDTMBase::HandleInitializeChannel: Channel Configuration or FDTDTMModules pointer is NULL");
               return;
            }
            CreateChannels(_ChannelConfiguration.FDTDTMModules);
         }
         Log.LeaveBlockMessage("Leaving : ProfibusDeviceDTMBase::HandleInitializeChannel");
      }

      /// <summary>
      /// Persists the base state first and then this class's values under fixed keys. It stops at
      /// the first failed write and returns false, which leaves the stream partly written. The keys
      /// and their order must match ReadFromStream.
      /// </summary>
      protected override bool WriteToStream(WritePersistManager persistManager)
      {
         bool bret = base.WriteToStream(persistManager);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing failed for persistManager");
            return bret;
         }

         // The three integer addresses are written before the advanced string values.
         // ReadFromStream reads them back in the same order.
         bret = persistManager.Write("Address1", _Address1);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing Address1 to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("Address2", _Address2);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing Address2 to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("Address3", _Address3);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing Address3 to Stream Persist Failed");
            return bret;
         }
         //Advanced tab
         bret = persistManager.Write("hartVersion", _HartVersion);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing HartVersion to Stream Persist Failed");
            return bret;
         }

         // Each advanced value is written as its string, whether it is the constructor default or
         // the value last set through HandleSetParameters or ReadFromStream.
         bret = persistManager.Write("pollingAddressRange", _PollingAddressRange);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing PollingAddressRange to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("shortTag", _ShortTag);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing ShortTag to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("longTag", _LongTag);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing LongTag to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("addressingMode", _AddressingMode);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing AddressingMode to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("ipAddress", _IPAddress);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing IPAddress to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("port", _Port);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing Port to Stream Persist Failed");
            return bret;
         }
         bret = persistManager.Write("ipProtocolVersion", _IpProtocolVersion);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing IPProtocolVersion to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("networkID", _NetworkID);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing NetworkID to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("longAddressByte1", _LongAddressByte1);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing LongAddressByte1 to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("longAddressByte2", _LongAddressByte2);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing LongAddressByte2 to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("longAddressByte3", _LongAddressByte3);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing LongAddressByte3 to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("longAddressByte4", _LongAddressByte4);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing LongAddressByte4 to Stream Persist Failed");
            return bret;
         }

         bret = persistManager.Write("longAddressByte5", _LongAddressByte5);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing LongAddressByte5 to Stream Persist Failed");
            return bret;
         }

         // The active protocol ID is the last key written, so a stream whose writing stopped
         // earlier lacks it.
         bret = persistManager.Write("activeProtocolId", _ActiveProtocolID);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::WriteToStream: Writing ActiveProtocolId to Stream Persist Failed");
            return bret;
         }

         // Reaching this line means every write succeeded, so bret is true.
         return bret;
      }

      /// <summary>
      /// Restores the base state and then the values written by WriteToStream, key by key in the
      /// same order. It stops at the first failed read and returns false. Fields read before the
      /// failure keep their new values, and later fields keep whatever they held before.
      /// </summary>
      protected override bool ReadFromStream(ReadPersistManager persistManager)
      {
         bool bret = base.ReadFromStream(persistManager);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading failed for persistManager");
            return bret;
         }

         // One object variable receives each value in turn and is overwritten by every Read call.
         object obj = null;
         bret = persistManager.Read("Address1", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading PARAM_ADDRESS_1 from Stream Persist Failed ");
            return bret;
         }
         // int.TryParse sets the address to 0 when the stored text does not parse, and its result
         // is not checked, so a bad value loads as 0 with no error.
         int.TryParse(obj.ToString(), out _Address1);

         bret = persistManager.Read("Address2", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading PARAM_ADDRESS_2 from Stream Persist Failed ");
            return bret;
         }
         int.TryParse(obj.ToString(), out _Address2);

         bret = persistManager.Read("Address3", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading PARAM_ADDRESS_3 from Stream Persist Failed ");
            return bret;
         }
         int.TryParse(obj.ToString(), out _Address3);

         //Advanced tab Hart version
         bret = persistManager.Read("hartVersion", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading HartVersion from Stream Persist Failed ");
            return bret;
         }
         // String values are taken as the stored object's ToString, so they come back exactly as
         // WriteToStream wrote them.
         _HartVersion = obj.ToString();

         bret = persistManager.Read("pollingAddressRange", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading PollingAddressRange from Stream Persist Failed ");
            return bret;
         }
         _PollingAddressRange = obj.ToString();

         bret = persistManager.Read("shortTag", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading ShortTag from Stream Persist Failed ");
            return bret;
         }
         _ShortTag = obj.ToString();

         bret = persistManager.Read("longTag", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading LongTag from Stream Persist Failed ");
            return bret;
         }
         _LongTag = obj.ToString();

         bret = persistManager.Read("addressingMode", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading AddressingMode from Stream Persist Failed ");
            return bret;
         }
         _AddressingMode = obj.ToString();

         bret = persistManager.Read("ipAddress", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading IPAddress from Stream Persist Failed ");
            return bret;
         }
         _IPAddress = obj.ToString();

         bret = persistManager.Read("port", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading Port from Stream Persist Failed ");
            return bret;
         }
         _Port = obj.ToString();

         bret = persistManager.Read("ipProtocolVersion", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading IPProtocolVersion from Stream Persist Failed ");
            return bret;
         }
         _IpProtocolVersion = obj.ToString();

         bret = persistManager.Read("networkID", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading NetworkID from Stream Persist Failed ");
            return bret;
         }
         _NetworkID = obj.ToString();

         bret = persistManager.Read("longAddressByte1", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading LongAddressByte1 from Stream Persist Failed ");
            return bret;
         }
         _LongAddressByte1 = obj.ToString();

         bret = persistManager.Read("longAddressByte2", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading LongAddressByte2 from Stream Persist Failed ");
            return bret;
         }
         _LongAddressByte2 = obj.ToString();

         bret = persistManager.Read("longAddressByte3", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading LongAddressByte3 from Stream Persist Failed ");
            return bret;
         }
         _LongAddressByte3 = obj.ToString();

         bret = persistManager.Read("longAddressByte4", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading LongAddressByte4 from Stream Persist Failed ");
            return bret;
         }
         _LongAddressByte4 = obj.ToString();

         bret = persistManager.Read("longAddressByte5", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading LongAddressByte5 from Stream Persist Failed ");
            return bret;
         }
         _LongAddressByte5 = obj.ToString();

         bret = persistManager.Read("activeProtocolId", ref obj);
         if (bret == false)
         {
            Log.Error("HartDeviceDTMBase::ReadFromStream: Reading ActiveProtocolId from Stream Persist Failed ");
            return bret;
         }
         _ActiveProtocolID = obj.ToString();

         // Reaching this line means every read succeeded.
         return bret;
      }

      /// <summary>
      /// Builds the printable device report with the packaged documentation stylesheet. It returns
      /// an empty string if the print manager cannot initialize.
      /// </summary>
      protected override string BuildPrintReport(PrintDefinition groupDefinition)
      {
         string ret = string.Empty;

         // The using block disposes the print manager once the report string has been built, or
         // once initialization has failed.
         using (var pManager = new PrintManager(this))
         {
            string stylessheetName = GetResourcePath("GetDocumentation");
            if (pManager.Initialize(stylessheetName))
               ret = pManager.Build(groupDefinition);
            else
               Log.Error("HartDeviceDTMBase::BuildPrintReport.Failed to initialize device dtm report.");
         }
         return ret;
      }             
      
      /// <summary>
      /// Chooses the protocol ID from the bus categories the frame offers. It returns the wireless
      /// description when it qualifies and the plain HART description otherwise. A null dictionary
      /// yields an empty string.
      /// </summary>
      protected override string GetSupportedProtocolID(Dictionary<string, string> busCategories)
      {
         string protocolID = string.Empty;

         if (busCategories == null)
         {
            Log.Error("HartDeviceDTMBase :: GetSupportedProtocolID : Failed to get Supported protocol ID, busCategories argument is null");
            return protocolID;
         }
        
         // The wireless protocol is chosen when the wireless category is listed with its ID.
         if (busCategories.Keys.Contains("HART_Wireless") && string.Join(",", busCategories.Values).ToLower().Contains(EnumUtility.GetEnumDescription(Protocols.HART_Wireless).ToString().ToLower()))
         {
            protocolID = EnumUtility.GetEnumDescription(Protocols.HART_Wireless);
         }
         else
         {
            protocolID = EnumUtility.GetEnumDescription(Protocols.HART);
         }
         return protocolID;
      }
      
      /// <summary>
      /// Decides whether a parameter document carries exported variables the offline device does
      /// not know. It returns true on the first empty key or unknown variable, in which case
      /// HandleSetParameters rejects the document. A null variable list, or one where every key is
      /// known, returns false.
      /// </summary>
      protected override bool IsUnknownParametersAreChanged(DtmParameter dtmParameter)
      {
         //Check if Unknown parameters are changed
         bool isChanged = true;
         var exportedVariables = dtmParameter.GetExportedVariables();
         // With no exported variables there is nothing to check, and the method falls through to
         // false.
         if (exportedVariables != null)
         {
            //Check If variables exported from the DTM matches the one defined in the OfflineDevice
            foreach (KeyValuePair<string, string> item in exportedVariables)
            {
               // An empty key counts as a changed unknown parameter, and the method stops at that
               // item.
               if (string.IsNullOrEmpty(item.Key))
               {
                  Log.Error(string.Format("DeviceDTMBase:: IsUnknownParametersAreChanged : Export item key is empty or NULL"));
                  return isChanged;
               }
               //Modified for HART. Ignoring the ExportVariable "FdtHartExtension" from IsUnknownParametersAreChanged()
               if ((item.Key != "FdtHartExtension") && (_OfflineDevice.GetVariableDefinition(item.Key) == null))
               {
                  Log.Error(string.Format("DeviceDTMBase:: IsUnknownParametersAreChanged : VariableDefinition is not found for {0}", item.Key));
                  return isChanged;
               }
            }
         }
         isChanged = false;
         return isChanged;
      }

      /// <summary>
      /// Compares two parameter documents for the offline compare. Both must load with the offline
      /// device's configuration, and both must yield a non-empty variable set. The result is
      /// CompareDtmParameters on the two sets. Any earlier failure returns false.
      /// </summary>
      protected override bool HandleOfflineCompare(string currentParameterXml, string otherParameterXml)
      {
         var result = false;
         var currentParam = new HartDTMParameter(_FrameSchemaPath, _FdtReleaseVersion, _OfflineDevice.FDADeviceConfiguration);
         result = currentParam.LoadXml(currentParameterXml);
         if (!result)
         {
            Log.Error("FFDeviceDtmBase::HandleOfflineCompare:Failed to load the currentDtmParameter xml");
            return result;
         }

         var otherDtmParam = new HartDTMParameter(_FrameSchemaPath, _FdtReleaseVersion, _OfflineDevice.FDADeviceConfiguration);
         result = otherDtmParam.LoadXml(otherParameterXml);
         if (!result)
         {
            Log.Error("FFDeviceDtmBase::HandleOfflineCompare:Failed to load the currentDtmParameter xml");
            return result;
         }

         // Each set holds the exported variables plus the device tag and storage state, so those
         // two values take part in the comparison.
         var currentParamList = GetDtmParameter(currentParam);
         if (currentParamList.Count <= 0)
         {
            Log.Error(string.Format("FFDeviceDtmBase::HandleOfflineCompare:Identification parameters are not available in the current dtm parameter xml of systemTag {0}",
                                _SystemTag));
            return result;
         }

         var otherParamList = GetDtmParameter(otherDtmParam);
         if (otherParamList.Count <= 0)
         {
            Log.Error("FFDeviceDtmBase::HandleOfflineCompare:Identification parameters are not available in the other dtm parameter xml");
            return result;
         }
         result = CompareDtmParameters(currentParamList, otherParamList);
         return result;
      }

      /// <summary>
      /// Turns a parsed parameter document into one name-to-value map for comparison. It returns an
      /// empty map for a null document. Otherwise it returns the exported variables with
      /// "DeviceTag" and "DtmStorageState" added.
      /// </summary>
      private Dictionary<string, string> GetDtmParameter(HartDTMParameter dtmParameter)
      {
         var paramvariableList = new Dictionary<string, string>();
         if (dtmParameter == null)
         {
            return paramvariableList;
         }

         paramvariableList = dtmParameter.GetExportedVariables();
         // Dictionary.Add throws if the exported variables already contain a "DeviceTag" or
         // "DtmStorageState" key.
         paramvariableList.Add("DeviceTag", dtmParameter.DeviceTag);
         paramvariableList.Add("DtmStorageState", dtmParameter.DTMStorageState);

         return paramvariableList;
      }

      /// <summary>
      /// Runs one channel query through the transaction manager and blocks the caller until a
      /// response is signalled or the HART timeout expires. It then returns the result object
      /// attached to the query. A null query returns null. Without a connection it returns at once
      /// with a Bad, no-connection result.
      /// </summary>
      public override AsyncQueryResult ExecuteCommand(IChannelQuery query)
      {
         if (query == null)
         {
            Log.Error("DeviceDTMBase::ExecuteCommand: IChannelQuery pointer is Null.");
            return null;
         }

         var asyncResult = new AsyncQueryResult();

         //Set the results 
         query.AsyncResult = asyncResult;

         // No transaction manager means HandleConnectResponse has not succeeded since the last
         // disconnect. The result is marked completed with BadNoConnection, and no wait takes
         // place.
         if (_TransactionManager == null)
         {
            asyncResult.Response.StatusCode = StatusCode.Bad;

            asyncResult.Response.Data = null;
            asyncResult.IsCompleted = true;
            asyncResult.Response.DiagnosticInfo = new DiagnosticInfo
            {
               StatusCode = StatusCode.BadNoConnection,
               AdditionalInfo = "No Connection",
            };
            return asyncResult;
         }

         // A new event is created for each call and stored in _WaitForResponse, the field through
         // which it can be signalled outside this method. This method only waits on it.
         var waitForResponse = new AutoResetEvent(false);
         _WaitForResponse = waitForResponse;
         //Put the query on the transaction queue.
         if (_TransactionManager.Enqueue(query) == false)
         {
            asyncResult.Response.StatusCode = StatusCode.Bad;

            asyncResult.Response.Data = null;
            asyncResult.IsCompleted = true;
            asyncResult.Response.DiagnosticInfo = new DiagnosticInfo
            {
               StatusCode = StatusCode.BadNoConnection,
               AdditionalInfo = "No Connection",
            };
         }
         // WaitOne takes the timeout in milliseconds. Its result is ignored, so after a timeout
         // the returned result may still be incomplete, and callers must check IsCompleted.
         waitForResponse.WaitOne(Convert.ToInt32(_HartCommunicationTimeout));
         return asyncResult;
      }

      #endregion

      #endregion
   }
}

/*
 * Implements a Foundation Fieldbus H1 device DTM on top of DeviceDTMBase. It fills XML templates
 * for identification, parameters, channels, connect and disconnect, and parses what the frame
 * sends back. A connection is opened in steps: the connect response leads to an SM identity
 * request, its reply leads to an FMS initiate request, and that reply starts the transaction
 * manager. HandleTransactionResponse sends each reply to the right step by reading
 * _FFH1CommunicationState, so that state must be set before each request goes out. The node, link,
 * selector, device id and tags are shared by parameter XML, the connection requests and stream
 * persistence. Upload, download and ExecuteCommand block until the online signal or a response
 * event is set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.DTM;
using SOLRELIO.DTMDevice;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
using SOLRELIO.FFDTM.Parsers;
using Jigfdt.Fdt100;
using CancellationToken = SOLRELIO.DTM.CancellationToken;

namespace SOLRELIO.FFDTM
{
	/// <summary>
	///   This class defines the fundamental methods and properties of a Foundation Fieldbus device dtm,
	///   all device dtms are derived from this class. This class provides helper methods to manage
	///   foundation fieldbus dtm. This clas provides basic implementarion for handling all 
	///   events retrived from the frame application. Clients of this class can override the virtual methods
	///   and customize the dtm based on the requirement.
	/// </summary>
	public class FFDeviceDTMBase : DeviceDTMBase
	{
		#region Private Members

		/// <summary>
		/// Fallback node address, used as the data link node and bus address only when _ThisNode is
		/// not positive.
		/// </summary>
		private int _NodeId;

		/// <summary>
		/// Preferred node address; when it is greater than zero it wins over _NodeId in
		/// HandleGetParameters, SendSMIdentityRequest and SendFMSInitiateRequest.
		/// </summary>
		private int _ThisNode;

		/// <summary>
		/// Link number sent with the node in the SM identity and FMS initiate requests; persisted
		/// under the key "LinkID".
		/// </summary>
		private int _ThisLink;

		/// <summary>
		/// VFD selector sent in both connection requests; it is only exchanged with parameter XML
		/// when _FdtReleaseVersion is not zero, and is persisted under the key "SelectorID".
		/// </summary>
		private int _Selector;

		/// <summary>
		/// PD tag kept for persistence; HandleGetParameters overwrites it with _DeviceTag each time
		/// it builds parameter XML.
		/// </summary>
		private string _PdTag = string.Empty;

		/// <summary>
		/// VFD tag placed in the FMS initiate request; only the constructor assigns it.
		/// </summary>
		private string _VFDTag = string.Empty;

		/// <summary>
		/// Device id; it starts as "0", is replaced by the SM identity response or by set
		/// parameters, and is reported as SMIBDeviceID.
		/// </summary>
		private string _DeviceID = string.Empty;

		/// <summary>
		/// Step of the H1 connection sequence; HandleTransactionResponse reads it to choose the
		/// handler for each incoming reply.
		/// </summary>
		private FFH1CommunicationState _FFH1CommunicationState;

		#endregion

		/// <summary>
		///   Default Constructor
		/// </summary>
		/// <param name="dtmDevTypeID">
		///   A device profile specified as a GUID. This component MUST identify
		///   the device type that this device DTM is associated with. This GUID MUST match the
		///   dtmDevTypeIdentification in this device DTM installation file (.fdtpkg file).
		/// </param>
		/// <param name="activeXProgID">
		///   This contains the ProgID of the ActiveX server (the class Id). 
		///   This should be registered as "&lt;DTM&gt;.DTM.1_2"
		/// </param>
		public FFDeviceDTMBase(string dtmDevTypeID, string activeXProgID) : base(dtmDevTypeID, activeXProgID)
		{
			// The application domain is later passed to AddExportedVariables and
			// SetSemanticInformation, so it must stay in step with what those helpers expect.
			_ApplicationDomain = "FDT_FoundationFieldbus";
			_ProtocolID = EnumUtility.GetEnumDescription(Protocols.FoundationFieldbus);
			_VFDTag = "FB VFD";
			_DeviceID = "0";
			// Starting in NoIdentity means HandleTransactionResponse hands no reply to any handler
			// until SendSMIdentityRequest moves the state on.
			_FFH1CommunicationState = FFH1CommunicationState.NoIdentity;

			// Connection and disconnection timeouts are set to 10000 and 5000, in whatever units
			// the base class uses for these fields.
			_ConnectionTimeOut = 10000;
			_DisConnectionTimeOut = 5000;
		}

		/// <summary>
		/// Process device identification information request FormatType="ff", XmlVersion="1.10".
		/// </summary>
		/// <param name="request">Device identification information request</param>
		/// <returns>device identification for the specified request</returns>
		protected override string HandleDeviceIdentificationInformation(string request, string protocolID)
		{
			string response = string.Empty;

			// The template path is looked up by key through GetResourcePath; unlike most other
			// templates in this class, it gets no GUID folder prefix.
			string deviceIdResoucePath = GetResourcePath("GetDeviceIdentification");
			SOLRELIO.DTM.FdtXmlParser deviceIdentificationParser = new SOLRELIO.DTM.FdtXmlParser(_FrameSchemaPath, protocolID);
			if (deviceIdentificationParser == null)
			{
				Log.Error("FFDeviceDTMBase::HandleDeviceIdentificationInformation: Unable to prepare deviceIdentification information xml, Parser is null");
				return response;
			}

			// A template that cannot be loaded gives an empty response, and only the parser knows
			// why.
			if (!deviceIdentificationParser.LoadFromFile(deviceIdResoucePath))
				return response;

			response = deviceIdentificationParser.Build();

			return response;
		}

		/// <summary>
		/// Returns the supported protocol id.
		/// </summary>
		/// <returns>The Foundation Fieldbus protocol id, or an empty string if no bus categories are given.</returns>
		protected override string GetSupportedProtocolID(Dictionary<string, string> busCategories)
		{
			string protocolID = string.Empty;

			// A null dictionary is the only case that yields an empty id; any other dictionary
			// gives the Foundation Fieldbus protocol description.
			if (busCategories == null)
			{
				Log.Error("FFDeviceDTMBase :: GetSupportedProtocolID : Failed to get Supported protocol ID, busCategories argument is null");
				return protocolID;
			}

			protocolID = EnumUtility.GetEnumDescription(Protocols.FoundationFieldbus);

			return protocolID;
		}

		/// <summary>
		/// Handles to get the parameter information.
		/// </summary>
		/// <param name="parameterPath">ParameterPath</param>
		/// <returns>DTM Parameter Xml </returns>
		protected override string HandleGetParameters(string parameterPath)
		{
			string parameterXmlDocument = string.Empty;

			// A non-zero _FdtReleaseVersion picks the newer parameter template, and zero picks the
			// 1.2 one; the same switch later chooses which fields and channel reference form get
			// written.
			string parameterInstanceResourcePath = GetResourcePath(_FdtReleaseVersion != 0 ? "GetDTMParameterInstance" : "GetDTMParameterInstance1_2");
			// Templates live under a fixed GUID folder, so the looked-up file name is prefixed
			// with that folder before loading.
			parameterInstanceResourcePath = "036D1691-387B-11D4-86E1-00E0987270B9\\" + parameterInstanceResourcePath;

			FFDTMParameter parameterObject = new FFDTMParameter(_FrameSchemaPath, _FdtReleaseVersion, _FDADeviceConfiguration);
			if (parameterObject == null)
			{
				Log.Error(string.Format("FFDeviceDTMBase::HandleGetParameters: Failed to load {0}", parameterInstanceResourcePath));
				return parameterXmlDocument;
			}

			if (!parameterObject.LoadFromFile(parameterInstanceResourcePath))
			{
				Log.Error(string.Format("FFDeviceDTMBase::HandleGetParameters: Failed to load {0}", parameterInstanceResourcePath));
				return parameterXmlDocument;
			}

			// DTM info supplies the identity, version and bus category fields below, so without it
			// no XML is built and an empty string is returned.
			if (_DtmInfo == null)
			{
				Log.Error(string.Format("FFDeviceDTMBase::HandleGetParameters: Failed to load {0}, _DtmInfo is null", parameterInstanceResourcePath));
				return parameterXmlDocument;
			}

			parameterObject.DTMStorageState = _DtmStorageState;
			parameterObject.DataSetState = _DtmDataState;

			parameterObject.ManufacturerId = _DtmInfo.ManufacturerID;
			// An empty device type id is left out, which keeps whatever value the template already
			// holds.
			if (!string.IsNullOrEmpty(_DtmInfo.DeviceTypeID))
				parameterObject.DeviceTypeID = _DtmInfo.DeviceTypeID.ToString();
			parameterObject.ClassificationID = _DtmInfo.ClassificationID;

			parameterObject.DeviceTag = _DeviceTag;
			parameterObject.DeviceTypeInformation = _DtmInfo.DeviceTypeInformation;

			parameterObject.AddSupportedLanguages(_SupportedLanguages);

			//Protocol Specific - FF
			parameterObject.PDTag = _PdTag = _DeviceTag;
			parameterObject.NodeID = _NodeId;
			parameterObject.ThisNode = _ThisNode;
			parameterObject.ThisLink = _ThisLink;
			parameterObject.SMIBDeviceID = _DeviceID;

			// The bus address prefers _ThisNode. For example, _ThisNode 0 and _NodeId 20 give
			// _BusAddress 20. When both are zero or negative, _BusAddress keeps its previous
			// value.
			if (_ThisNode > 0)
			{
				_BusAddress = _ThisNode;
			}
			else if (_NodeId > 0)
			{
				_BusAddress = _NodeId;
			}

			// Slave address, selector, modification flag and device type id exist only in the
			// newer schema, so they are skipped for release version zero.
			if (_FdtReleaseVersion != 0)
			{
				//Set the slave address.
				parameterObject.SetSlaveAddress(_BusAddress);
				parameterObject.VfdSelector = _Selector;
				parameterObject.ModifiedInDevice = _DataModifiedInDevice;

				parameterObject.DtmDevTypeID = _DtmDevTypeID;
				parameterObject.DtmDevTypeIDVersion = _DtmDevTypeIDVersion;
			}

			parameterObject.AddBusCategory(_DtmInfo.SupportedProtocols);
			parameterObject.SetVersionInformation(_DtmInfo.Name, _DtmInfo.VendorName, _DtmInfo.Version,
			                                      _DtmInfo.Date, _DtmInfo.Descriptor);
			// One channel reference is written for each configured channel; the newer form also
			// carries the protocol id and the "processValue" semantic.
			foreach (var channel in _ChannelConfiguration.GetAllChannels())
			{
				if (_FdtReleaseVersion != 0)
					parameterObject.AddChannelReference(channel.Name, _ProtocolID, "processValue");
				else
					parameterObject.AddChannelReference1_2(channel.Name);
			}

			// Build the exported variables 			
			AddExportedVariables(parameterObject, _ApplicationDomain);

			parameterXmlDocument = parameterObject.Build();

			return parameterXmlDocument;
		}
		/// <summary>
		/// Loads parameter XML sent by the frame into the DTM's fields, writes the exported
		/// variables to the offline database and asks for a save. It returns false when the XML
		/// does not load or unknown parameters changed.
		/// </summary>
		protected override bool HandleSetParameters(string parameterPath, string FdtXmlDocument)
		{
			FFDTMParameter ffDTMParameter = new FFDTMParameter(_FrameSchemaPath, _FdtReleaseVersion,
			                                                   _FDADeviceConfiguration);
			if (ffDTMParameter == null)
			{
				Log.Error("FFDeviceDTMBase::HandleSetParameters: Unable to set parameter xml, ffDTMParameter parser is null");
				return false;
			}

			// When the XML fails to load, no field has been touched yet, so the DTM keeps its
			// previous settings.
			if (!ffDTMParameter.LoadXml(FdtXmlDocument))
			{
				Log.Error("FFDeviceDTMBase::HandleSetParameters: Error occured while Loading FdtXmlDocument");
				return false;
			}

			// The data state is marked modified and transient before the fields are copied, and
			// marked again before SaveRequest.
			_DtmDataState = DTMDataState.ValidModified;
			_DtmStorageState = "transient";

			_DeviceTag = ffDTMParameter.DeviceTag;
			//Protocol Specific - FF
			_ThisNode = ffDTMParameter.ThisNode;
			_ThisLink = ffDTMParameter.ThisLink;
			_NodeId = ffDTMParameter.NodeID;
			_PdTag = ffDTMParameter.PDTag;
			_DeviceID = ffDTMParameter.SMIBDeviceID;

			// Selector and bus address are only taken from the document for newer release
			// versions, which matches what HandleGetParameters writes.
			if (_FdtReleaseVersion != 0)
			{
				_Selector = ffDTMParameter.VfdSelector;
				_BusAddress = ffDTMParameter.GetSlaveAddress();
			}

			// This check runs after the tag, node, link, PD tag and device id have already been
			// copied, so those fields stay updated even when false is returned.
			if (this.IsUnknownParametersAreChanged(ffDTMParameter))
			{
				ReportErrorToFrame("Unknown Parameters are Changed");
				Log.Error("FFDeviceDTMBase::HandleSetParameters: Unknown parameters are changed.");
				return false;
			}

			// Exported variables are written to the offline database only after the
			// unknown-parameter check passes.
			WriteExportVariablesToOfflineDataBase(ffDTMParameter);

			_DtmDataState = DTMDataState.ValidModified;
			_DtmStorageState = "transient";
			SaveRequest();

			return true;
		}

		/// <summary>
		/// Builds the live channel objects. For the default channel type they come from the
		/// packaged default configuration, and for the persistence type from modules already held
		/// in _ChannelConfiguration. Other channel types do nothing.
		/// </summary>
		protected override void HandleInitializeChannel(ChannelType type)
		{
			if(type == ChannelType.DefaultChannel)
			{
				DefaultChannelConfiguration defaultChannelConfig = new DefaultChannelConfiguration();
				string defaultChannelResourcePath = GetResourcePath("GetDefaultChannelConfiguration");
				// Default channel configuration sits under the "DTM" folder, without the GUID
				// folder used by the XML templates.
				defaultChannelResourcePath = "DTM\\" + defaultChannelResourcePath;
				bool isLoaded = defaultChannelConfig.Load(defaultChannelResourcePath);
				if (isLoaded)
				{
					List<DTMModuleDefinition> channelModules = defaultChannelConfig.GetChannelModules();
					if (channelModules != null)
					{
						// This overload also creates the persisted module and channel definitions,
						// unlike the one used for persistence channels.
						CreateChannels(channelModules);
					}
					else
					{
						Log.Error("FFDeviceDTMBase::HandleInitializeChannel: DefaultChannelConfiguration is not defined for the DTM.");
					}
				}
				else
				{
					Log.Error("FFDeviceDTMBase::HandleInitializeChannel: Failed to load Default Channel Config File from the Path " + defaultChannelResourcePath);
				}
			}
			else if(type == ChannelType.PersistenceChannel)
			{
				// Persisted modules only exist after an earlier default build or a stream load, so
				// an empty list is logged and no channels are created.
				if(_ChannelConfiguration != null && _ChannelConfiguration.FDTDTMModules != null && _ChannelConfiguration.FDTDTMModules.Count > 0 )
				{
					CreateChannels(_ChannelConfiguration.FDTDTMModules);
				}
                else
                {
                    Log.Error("FFDeviceDTMBase::HandleInitializeChannel: Channel Configuration or FDTDTMModules pointer is NULL");
                }
                    
			}
		}

		/// <summary>
		/// Creates the live channels and their persisted definitions from module names. It looks up
		/// each module by Name, then its option by OptionalName, then each child channel's FF
		/// definition, and skips any entry it cannot resolve. Each module is added to
		/// _ChannelConfiguration before its channels.
		/// </summary>
		private void CreateChannels(List<DTMModuleDefinition> channelModules)
		{
			if(channelModules == null)
			{
				Log.Error("FFDeviceDTMBase::CreateChannels: Channel module definition list is null.");
				return;
			}
			ChannelModuleConfiguration moduleConfig = new ChannelModuleConfiguration();
			string channelModuleDefResourcePath = GetResourcePath("GetChannelModuleDefinition");
			// The module definition file sits under both the "DTM" folder and the GUID folder,
			// unlike the default channel file.
			channelModuleDefResourcePath = "DTM\\036D1691-387B-11D4-86E1-00E0987270B9\\" + channelModuleDefResourcePath;
			if (!moduleConfig.Load(channelModuleDefResourcePath))
			{
				Log.Error("FFDeviceDTMBase::CreateChannels: ChannelModuleDefinition is not defined");
				return; 
			}

			// Input channels and all other channels keep separate running bit offsets, while
			// channelNumber counts every channel across all modules.
			int numberOfInputBits = 0;
			int numberOfOutputBits = 0;
			int channelNumber = 0;
			foreach (DTMModuleDefinition module in channelModules)
			{
				if (module == null)
					continue;
				IConfigurationElement moduleConfigurationElement = moduleConfig.GetChannelModuleDefinition(module.Name);
				if (moduleConfigurationElement == null)
				{
					Log.Error(
						string.Format(
							"FFDeviceDTMBase::CreateChannels: Unable to find the module configuration item = {0}",
							module.Name));
					continue;
				}
				IConfigurationElement moduleOptionConfigurationElement =
					moduleConfigurationElement.GetElement(module.OptionalName);

				// An option with no children would create no channels, so the module is skipped
				// before anything is added to the configuration.
				if (moduleOptionConfigurationElement == null || moduleOptionConfigurationElement.Children == null)
				{
					Log.Error(
						string.Format(
							"FFDeviceDTMBase::CreateChannels: Unable to find the option configuration item = {0} ",
							module.OptionalName));
					continue;
				}

				DTMPersistantModuleDefinition persistantModule = new DTMPersistantModuleDefinition
				                                                 	{
				                                                 		Name = module.Name,
				                                                 		OptionalName = module.OptionalName
				                                                 	};
				_ChannelConfiguration.AddModule(persistantModule);

				foreach (ConfigurationElement channel in moduleOptionConfigurationElement.Children)
				{
					if (channel == null)
						continue;
					FFChannelDefinition moduleOptionChannelDefinition = moduleConfig.GetChannelDefinitions(channel.Name) as FFChannelDefinition;
					if (moduleOptionChannelDefinition == null)
					{
						Log.Error(
							string.Format(
								"FFDeviceDTMBase::CreateChannels: Unable to find the Channel definition for the  channel = {0} ",
								channel.Name));
						continue;
					}
					GenricFDTDTMChannel iFDTChannel = new GenricFDTDTMChannel();
					iFDTChannel.Init(moduleOptionChannelDefinition.Name, _GenericDtm);

					// Dictionary.Add throws when the name is already present, so channel names
					// must be unique across all modules and across repeated calls.
					_ChannelsDictionary.Add(moduleOptionChannelDefinition.Name, iFDTChannel);

					var persistantChannel = new DTMPersistantChannelDefinition
					                        	{
					                        		Name = moduleOptionChannelDefinition.Name,
					                        		DataType = moduleOptionChannelDefinition.DataType,
					                        		ChannelType = moduleOptionChannelDefinition.ChannelType,
					                        		Label = GetLocalizedString(moduleOptionChannelDefinition.Label),
					                        		Index = moduleOptionChannelDefinition.Index,
					                        		SubIndex = moduleOptionChannelDefinition.SubIndex,
					                        		BitLength = moduleOptionChannelDefinition.BitLength,
					                        		Api = moduleOptionChannelDefinition.Api,
					                        		Protected = moduleOptionChannelDefinition.Protected
					                        	};
					// The "input" comparison is exact and case-sensitive; any other type,
					// including a differently cased one, counts toward the output bits.
					if (moduleOptionChannelDefinition.ChannelType == "input")
					{
						// The bit position adds the definition's own offset to the bytes already
						// used in that direction. For example, an input with ByteCount 2 gives a
						// counter of 16, so a following input with BitPosition 3 sits at bit 19.
						persistantChannel.BitPosition = numberOfInputBits + moduleOptionChannelDefinition.BitPosition;
						numberOfInputBits += (moduleOptionChannelDefinition.ByteCount * 8);
					}
					else
					{
						persistantChannel.BitPosition = numberOfOutputBits + moduleOptionChannelDefinition.BitPosition;
						numberOfOutputBits += (moduleOptionChannelDefinition.ByteCount * 8);
					}
					persistantChannel.ChannelNumber = channelNumber;
					channelNumber++;
					persistantModule.AddChannel(persistantChannel);
				}
			}
		}
		
		/// <summary>
		/// Rebuilds only the live channel objects from persisted modules; the persisted
		/// definitions, bit positions and numbers are used as stored.
		/// </summary>
		private void CreateChannels(List<DTMPersistantModuleDefinition> modules)
		{
			foreach (DTMPersistantModuleDefinition module in modules)
			{
				if (module == null)
					continue;

				// A module with no persisted channels is logged and skipped, and the modules after
				// it are still processed.
				if (module.FDTDTMChannels == null || module.FDTDTMChannels.Count <= 0)
				{
					Log.Error(
					    string.Format(
					        "FFDeviceDTMBase::CreateChannels: Unable to find the Channel definition for the  option configuration item = {0}",
					        module.OptionalName));
					continue;
				}


				foreach (var channel in module.FDTDTMChannels)
				{
					if (channel == null)
						continue;
					GenricFDTDTMChannel iFDTChannel = new GenricFDTDTMChannel();
					iFDTChannel.Init(channel.Name, _GenericDtm);
					// As in the other overload, a repeated channel name makes Dictionary.Add
					// throw.
					_ChannelsDictionary.Add(channel.Name, iFDTChannel);
				}
			}
		}

		/// <summary>
		/// Gets the channel data. FormatType="ff", XmlVersion="1.10"
		/// </summary>
		/// <param name="parameterPath">ParameterPath</param>
		/// <param name="protocolId">ProtocolId</param>
		/// <param name="channelID">ChannelId</param>
		/// <returns>Channel parameter xml</returns>
		public override string HandleGetChannelData(string parameterPath , string protocolId, string channelID)
		{
			string channelParameterXml = string.Empty;
			// The channel is looked up by channelID, which is the same name key used when channels
			// were created; an unknown id gives empty XML.
			DTMPersistantChannelDefinition channel = _ChannelConfiguration.GetChannel(channelID);
			if (channel == null)
			{
				Log.Error(string.Format("FFDeviceDTMBase::HandleGetChannelData:Failed to get channel data for the channel - {0}, unable to ge the channel definition for this channel",channelID));
				return channelParameterXml;
			}
			// For a protocol id that IsFdtDeviceTypeSupported rejects, a basic channel document
			// with only the label, name and vendor data is returned.
			if (!IsFdtDeviceTypeSupported(protocolId))
			{				
				BasicChannelParameter basicChannelParameter = new BasicChannelParameter(_FrameSchemaPath);
				string basicChannelParameterResourcePath = GetResourcePath("GetBasicChannelParameter");
				basicChannelParameterResourcePath = "036D1691-387B-11D4-86E1-00E0987270B9\\" + basicChannelParameterResourcePath;
				if (!basicChannelParameter.LoadFromFile(basicChannelParameterResourcePath))
				{
					Log.Error("FFDeviceDTMBase::HandleGetChannelData. Failed to load BasicChannelParameter xmlSchema");
					return channelParameterXml;
				}
				basicChannelParameter.SetVendorInformation(_DtmInfo.Name, _DtmInfo.VendorName, _DtmInfo.Version, _DtmInfo.Date);
				basicChannelParameter.SetBasicChannel(channel.Label, channel.Name);
				channelParameterXml = basicChannelParameter.Build();

				return channelParameterXml;
			}
			Log.Error(string.Format("FFDeviceDTMBase::HandleGetChannelData : Unable to get the channelData, Protocol ID {0} is not supported. ",protocolId));
			// Supported protocols get the full FF channel document, with the template chosen by
			// release version the same way as for parameters.
			string channelResourcePath = string.Empty;
			if (_FdtReleaseVersion != 0)
				channelResourcePath = GetResourcePath("GetChannelParameter");
			else
				channelResourcePath = GetResourcePath("GetChannelParameter1_2");
			channelResourcePath = "036D1691-387B-11D4-86E1-00E0987270B9\\" + channelResourcePath;

			FFChannelParameters channelParameter = new FFChannelParameters(_FrameSchemaPath);
			if (channelParameter == null)
			{
				Log.Error("FFDeviceDTMBase::HandleGetChannelData. Failed to get channel data, ChannelParameter parser is null");
				return channelParameterXml;
			}
			if (!channelParameter.LoadFromFile(channelResourcePath))
			{
				Log.Error("FFDeviceDTMBase::HandleGetChannelData. Failed to load ChannelParameter xmlSchema");
				return channelParameterXml;
			}

			// Failures of the setters below are only logged; the document is still built with
			// whatever values the template held.
			if (! channelParameter.SetVersionInformation(_DtmInfo.Name, _DtmInfo.VendorName, _DtmInfo.Version, _DtmInfo.Date))
			{
				Log.Error(string.Format("FFDeviceDTMBase::HandleGetChannelData. Failed to set channelParameter version information for the channel {0}",channelID));
			}
			if (!channelParameter.SetFDTChannel(channel.Label, channel.Name, channel.Protected,channel.ChannelNumber,channel.DataType, channel.ChannelType))
			{
				Log.Error(string.Format("FFDeviceDTMBase::HandleGetChannelData. Failed to set FDT Channel information for the channel {0}",channelID));
			}

			if (_FdtReleaseVersion != 0)
			{
				// Semantic information exists only in the newer schema, so it is skipped for
				// release version zero.
				if (!channelParameter.SetSemanticInformation(_ApplicationDomain,channelID))
				{
					Log.Error(string.Format("FFDeviceDTMBase::HandleGetChannelData. Failed to set Semantic information for the channel {0}", channelID));
				}
			}

			// The parameter address uses the communication reference from the last successful
			// connect response, plus the channel's index and subindex; before any connect the
			// reference may still be empty.
			if (!channelParameter.SetParameterAddress(_CommunicationReference, channel.Index, channel.SubIndex))
			{
				 Log.Error(string.Format("FFDeviceDTMBase::HandleGetChannelData. Failed to set parameter address for the channel {0}",channelID));
			}
			
			channelParameterXml = channelParameter.Build();

			return channelParameterXml;
		}
        /// <summary>
        /// Applies a channel document from the frame. Only the "protected by channel assignment"
        /// value is copied onto the stored channel; every other field in the document is ignored.
        /// </summary>
        public override bool HandleSetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML)
		{
			bool retVal = false;
			if (!IsFdtDeviceTypeSupported(protocolId))
			{
				Log.Error(string.Format("FFDeviceDTMBase::HandleSetChannelData. return false since DTM not support given protocol id = {0} ", protocolId));
				return retVal;
			}

			FFChannelParameters channelParameter = new FFChannelParameters(_FrameSchemaPath);
			// The document is parsed before the channel is looked up, so malformed XML fails even
			// for an unknown channel.
			if (!channelParameter.LoadXml(channelParamXML))
			{
				Log.Error("FFDeviceDTMBase::HandleSetChannelData: channelParamXML Parse failed");
				return retVal;
			}

			int protectedValue = channelParameter.GetProtectedByChannelAssignment();
			DTMPersistantChannelDefinition channel = _ChannelConfiguration.GetChannel(channelName);
			if (channel == null)
			{
				Log.Error("FFDeviceDTMBase::HandleSetChannelData: channelParamXML Parse failed");
				return retVal;
			}

			channel.Protected = protectedValue;
			retVal = true;
			return retVal;
		}

		/// <summary>
		/// Prepares the connection request xml.
		/// </summary>
		public override string PrepareConnectionRequest()
		{
			// Returns an empty string if the resource key does not resolve or the template does
			// not load; otherwise it returns the template as built, with no DTM values filled in.
			string connectionRequest = string.Empty;
			string connectRequestResourcePath = GetResourcePath("GetConnectionRequest");
			if (string.IsNullOrEmpty(connectRequestResourcePath))
			{
				Log.Error("FFDeviceDTMBase::PrepareConnectRequest. Failed to get connection request xml resource path,returning empty connection request xml");
				return connectionRequest;
			}
			connectRequestResourcePath = "036D1691-387B-11D4-86E1-00E0987270B9\\" + connectRequestResourcePath;
			FdtXmlParser connectRequest = new FdtXmlParser(_FrameSchemaPath);
			if(! connectRequest.LoadFromFile(connectRequestResourcePath))
			{
				Log.Error("FFDeviceDTMBase::PrepareConnectRequest. Failed to load Connection Request xml Schema,returning empty connection request xml");
				return connectionRequest;
			}
			connectionRequest = connectRequest.Build();

			return connectionRequest;
		}

		/// <summary>
        /// This event is called when connection response is received from the Frame application.
		/// </summary>
        /// <param name="invokeId">Ths identifier associated with this IFdtCommunication request.</param>
        /// <param name="response">Contain results from connection request</param>
        public override void IFdtCommunicationEvents_OnConnectResponse(string invokeId, string response)
		{            
            // Parent tag and channel are captured before the state check, so they update even when
            // the response is then rejected.
            ParentTag = GetParentDTMTag();
            ParentChannel = GetParentDTMChannel();
            // Only the Online, GoingOffline and GoingOnline states may accept a connect response.
            // In any other state the online signal is set so blocked callers wake up, and the
            // response is dropped.
            if (DTMState.Online != _DtmState && DTMState.GoingOffline != _DtmState &&
                DTMState.GoingOnline != _DtmState && DTMState.Online != _DtmState)
            {
                SetOnlineSignalEvent();
                Log.Error(string.Format("DeviceDTMBase::IFdtCommunicationEvents_OnConnectResponse: State machine failed,Current state = {0} ",_DtmState));
                return;
            }

            // A false result covers a response that cannot be parsed, a communication error and a
            // missing communication reference. Each of these wakes the waiters and reports
            // NotConnected.
            if (!HandleConnectResponse(response))
            {
                SetOnlineSignalEvent();
                _ConnectionStatus = CommunicationStatus.NotConnected;                
                _DtmState = DTMState.Online;
                OnFunctionChanged(); 
                Log.Error(string.Format("DeviceDTMBase::IFdtCommunicationEvents_OnConnectResponse: Failed to connect. Connection response = {0}", response));
            }
		}

		/// <summary>
		/// Parses the frame's connect response. On success it stores the communication reference,
		/// marks the connection Connected, builds the online device and starts the SM identity
		/// step. It returns false for parse errors, communication errors and a missing reference.
		/// </summary>
		protected override bool HandleConnectResponse(string response)
		{
			bool retVal = false;
			FFH1ConnectResponse connectResponse = new FFH1ConnectResponse(_FrameSchemaPath, _ProtocolID);
			if (!connectResponse.LoadXml(response))
			{
				Log.Error(string.Format("FFDeviceDTMBase::HandleConnectResponse: Unable to load the HandleConnectResponse {0}", response));
				return retVal;
			}

			if (connectResponse.IsCommunicationError())
			{
				Log.Error("FFDeviceDTMBase::HandleConnectResponse comError TRUE");
				string communicationError = connectResponse.GetCommunicationErrorString();
				string errorTag = connectResponse.GetCommunicationErrorTag();
				string errorDescription = connectResponse.GetCommunicationErrorDescriptor();
				// The frame gets one message made of the error string, followed by the tag and the
				// description when they are present. For example, error "E1" with tag "T" and no
				// description gives "...Error String = E1, Error Tag = T".
				string errorMsg = "Could not connect to the device. Please verify the network and wire setup.\r\nError String = " + communicationError;
				if (!string.IsNullOrEmpty(errorTag))
				{
					errorMsg += ", Error Tag = " + errorTag;
				}
				if (!string.IsNullOrEmpty(errorDescription))
				{
					errorMsg += ", Error description = " + errorDescription;
				}
				Log.Error(string.Format("FFDeviceDTMBase::HandleConnectResponse Connect request failed: {0}",errorMsg));
				ReportErrorToFrame(errorMsg);
			}
			else
			{
				// This reference is kept for the rest of the session; the SM identity request,
				// channel parameter addresses, the disconnect request and the disconnect response
				// check all use it.
				this._CommunicationReference = connectResponse.GetCommunicationReference();
				if (string.IsNullOrEmpty(_CommunicationReference))
				{
					Log.Error("FFDeviceDTMBase::HandleConnectResponse GetCommunicationReference failed");
					return retVal;
				}
				// Connected is set before the device is identified; the later steps set
				// NotConnected again if identity or FMS initiate fails.
				this._ConnectionStatus = CommunicationStatus.Connected;
				retVal = BuildOnlineDevice();
				if (!retVal)
				{
					Log.Error("FFDeviceDTMBase::HandleConnectResponse: Unable to build the device object.");
					SetOnlineSignalEvent();
					OnFunctionChanged();
					// Returning true here keeps IFdtCommunicationEvents_OnConnectResponse from
					// running its failure branch, since the online signal and function change have
					// already been raised on this path.
					return true;
				}
				Log.Debug("FFDeviceDTMBase::HandleConnectResponse: Device object built successfully.");
				// The transaction manager is created now but only started after a valid FMS
				// initiate response, and only from then on are replies sent to it.
				_TransactionManager = new FFTransactionManager(_GIT);
				SendSMIdentityRequest();
			}
			return retVal;
		}

		/// <summary>
		/// Sends the SM identity request that asks which device answers at the configured link,
		/// node and selector. Setting the state to SMIdentify sends its reply to
		/// HandleSMIdentityResponse.
		/// </summary>
		private void SendSMIdentityRequest()
		{
			FFH1SMIdentityrequest request = new FFH1SMIdentityrequest(_FrameSchemaPath, _ProtocolID);
			string smIdentityRequestResourcePath = GetResourcePath("GetSMIdentityRequest");
			smIdentityRequestResourcePath = "036D1691-387B-11D4-86E1-00E0987270B9\\" + smIdentityRequestResourcePath;
			
			if(! request.LoadFromFile(smIdentityRequestResourcePath))
			{
				Log.Error("FFDeviceDTMBase::SendSMIdentityRequest:Failed to send the SMIdentity Request, unable to load the SMIdentityRequest xml");
				return;
			}

			// The node sent is _ThisNode when it is greater than zero, otherwise _NodeId; the same
			// rule is used in SendFMSInitiateRequest.
			if (!request.UpdateSMIdentityParam(_CommunicationReference, _ThisLink,  (_ThisNode > 0) ? _ThisNode : _NodeId,  _Selector))
			{
				Log.Error("FFDeviceDTMBase::SendSMIdentityRequest: Failed to send the SMIdentity Request, unable to update the parameter value to SMIdentity request");
				return;
			}

			string smIdentityResponseXml = request.Build();

			if(string.IsNullOrEmpty(smIdentityResponseXml))
			{
				Log.Error("FFDeviceDTMBase::SendSMIdentityRequest: Failed to send the SMIdentity Request, SMIdentify Request xml is null or Empty");
				return;
			}

			// The state is set before TransactionRequest so that a reply arriving during the call
			// is still sent to HandleSMIdentityResponse.
			this._FFH1CommunicationState = FFH1CommunicationState.SMIdentify;
			Log.Debug("FFDeviceDTMBase::SendSMIdentityRequest TransactionRequest _FFH1CommunicationState changed to SMIdentify");
			string invokeId = Guid.NewGuid().ToString();
			if (_Communication == null)
			{
				Log.Error("FFDeviceDTMBase::SendSMIdentityRequest: Failed to send the SMIdentity Request, FdtCommunication pointer is null");
				return;
			}
				// When the send fails, the state goes back to NoIdentity and the online signal is
				// set, so waiters blocked in upload or download continue and see NotConnected.
				if(!_Communication.TransactionRequest(invokeId, smIdentityResponseXml))
				{
					this._ConnectionStatus = CommunicationStatus.NotConnected;
					_DtmState = DTMState.Online;
					Log.Debug(string.Format("FFDeviceDTMBase::SendSMIdentityRequest ConnectionStatus changed to {0}",this._ConnectionStatus));
					OnFunctionChanged();
					this._FFH1CommunicationState = FFH1CommunicationState.NoIdentity;
					SetOnlineSignalEvent();
					Log.Error("FFDeviceDTMBase::SendSMIdentityRequest TransactionRequest failed");
					return;
				}
		}

		/// <summary>
		/// Handles the SM identity reply. It takes the device id and tag from the reply, then moves
		/// on to FMS initiate. A communication error or a reply with no id and no tag ends the
		/// connection attempt as NotConnected.
		/// </summary>
		private bool HandleSMIdentityResponse(string invokeId, string response)
		{
			bool retVal = false;
			if (string.IsNullOrEmpty(response))
			{
				Log.Error("FFDeviceDTMBase::HandleSMIdentityResponse:Failed to parse the response, response xml is null");
				return retVal;
			}
			FFH1SMIdentityResponse smIdentityParser = new FFH1SMIdentityResponse(_FrameSchemaPath, _ProtocolID);
			if (smIdentityParser == null)
			{
				Log.Error("FFDeviceDTMBase::HandleSMIdentityResponse:Failed to parse the response, SMIdentityParser is null");
				return retVal;
			}

			retVal = smIdentityParser.LoadXml(response);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::HandleSMIdentityResponse:Unable to load response xml");
				return retVal;
			}
			// On a communication error the state goes back to NoIdentity and waiters are released,
			// so later replies are no longer sent to any handler.
			retVal = smIdentityParser.IsCommunicationError();
			if(retVal)
			{
				Log.Error("FFDeviceDTMBase::HandleSMIdentifyResponse:CommunicationError");
				this._ConnectionStatus = CommunicationStatus.NotConnected;
				_DtmState = DTMState.Online;
				this._FFH1CommunicationState = FFH1CommunicationState.NoIdentity;
				OnFunctionChanged();
				SetOnlineSignalEvent();
				return retVal;
			}
			// The device id and tag from the device replace the configured values; the tag is then
			// used as the FMS initiate tag and saved by WriteToStream.
			this._DeviceID = smIdentityParser.GetResponseEntryDeviceID();
			Log.Debug(string.Format("FFDeviceDTMBase::HandleSMIdentityResponse:_DeviceID set to {0}", this._DeviceID));
			this._DeviceTag = smIdentityParser.GetResponseEntryTag();
			Log.Debug(string.Format("FFDeviceDTMBase::HandleSMIdentityResponse:_DeviceTag set to {0}", this._DeviceTag));

			// The sequence goes on when at least one of id and tag is non-empty, and stops only
			// when both are empty.
			if (string.IsNullOrEmpty(_DeviceID) && string.IsNullOrEmpty(_DeviceTag))
			{
				this._ConnectionStatus = CommunicationStatus.NotConnected;                
				_DtmState = DTMState.Online;
				OnFunctionChanged();
				Log.Error("FFDeviceDTMBase::HandleSMIdentityResponse:Either DeviceID or DeviceTag is null, Status is changed to NotConnected");
				return false;
			}
			
			retVal = SendFMSInitiateRequest();
			if(!retVal)
			{
				Log.Error("FFDeviceDTMBase::HandleSMIdentifyResponse:Failed to send FMSInitiateRequest");
			}
			return retVal;
		}

		/// <summary>
		/// Builds and sends the FMS initiate request from the communication reference, the device
		/// tag found by SM identify, the data link address and the VFD tag. A failure while filling
		/// the request or sending it returns false.
		/// </summary>
		private bool SendFMSInitiateRequest()
		{
			bool retVal = false;
			FFFMSInitiateRequest request = new FFFMSInitiateRequest(_FrameSchemaPath);
			if (request == null)
			{
				Log.Error("FFDeviceDTMBase::SendFMSInitiateRequest: Failed to send the request, FMSInitiateRequest parser pointer is null");
				return retVal;
			}
			string FMSInitiateRequestPath = GetResourcePath("GetFMSInitiateRequest");
			FMSInitiateRequestPath = "036D1691-387B-11D4-86E1-00E0987270B9\\" + FMSInitiateRequestPath;
			retVal = request.LoadFromFile(FMSInitiateRequestPath);
			if (!retVal)
			{
				Log.Error("FFDeviceDTMBase::SendFMSInitiateRequest: Failed to send the request, unable to load the request xml");
				return retVal;
			}

			// "VCRSelector" names the field the helper fills in; the communication reference and
			// the device tag from SM identify go into it.
			retVal = request.SetFMSInitiateRequestParam("VCRSelector", _CommunicationReference, _DeviceTag);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::SendFMSInitiateRequest: Unable to update FMSInitiateRequest Parameter");
				return false;
			}
			retVal = request.SetDataLinkAddress(_ThisLink, (_ThisNode > 0) ? _ThisNode : _NodeId, _Selector);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::SendFMSInitiateRequest: Unable to update DataLinkAddress Parameter");
				return false;
			}
			// A VFD tag that cannot be set is only logged, and the request is still built and
			// sent.
			retVal = request.SetVfdTag(_VFDTag);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::SendFMSInitiateRequest: Unable to update VfdTag Parameter");
			}
			string request_Xml = request.Build();
			string invokeId = Guid.NewGuid().ToString();
			if (_Communication == null)
			{
				Log.Error("FFDeviceDTMBase::SendFMSInitiateRequest: Failed to send the SMIdentity Request, FdtCommunication pointer is null");
				return retVal;
			}
			// The state must be FMSInitiate before the request goes out, because the reply may
			// arrive before TransactionRequest returns and HandleTransactionResponse routes it by
			// this state.
			this._FFH1CommunicationState = FFH1CommunicationState.FMSInitiate;
			retVal = _Communication.TransactionRequest(invokeId, request_Xml);
			if(! retVal)
			{
				// A failed send returns the state to NoIdentity and marks the connection
				// NotConnected; unlike the SM identity path, the online signal is not set here.
				this._ConnectionStatus = CommunicationStatus.NotConnected;
				Log.Debug(string.Format("FFDeviceDTMBase::SendFMSInitiateRequest ConnectionStatus changed to {0}",this._ConnectionStatus));
				OnFunctionChanged();
				this._FFH1CommunicationState = FFH1CommunicationState.NoIdentity;
				Log.Error("FFDeviceDTMBase::SendFMSInitiateRequest TransactionRequest failed");
				return false;
			}
			Log.Debug("FFDeviceDTMBase::SendFMSInitiateRequest:FFH1CommunicationState is set to FMSInitiate");
			return retVal;
		}

		/// <summary>
		/// Handles the FMS initiate reply. A valid communication reference in the reply starts the
		/// transaction manager, marks the connection Connected and tells _DtmEvents that the DTM is
		/// online. Without a reference, the DTM goes back to NotConnected and reports offline.
		/// </summary>
		private bool HandleFMSInitiateResponse(string invokeId, string response)
		{
			bool retVal = false;
			if (string.IsNullOrEmpty(response))
			{
				Log.Error("FFDeviceDTMBase::HandleFMSInitiateResponse:Failed to parse the response, response xml");
				return retVal;
			}
			FFFMSInitiateResponse fmsInitiateResponse = new FFFMSInitiateResponse(_FrameSchemaPath);
			if (fmsInitiateResponse == null)
			{
				Log.Error("FFDeviceDTMBase::HandleFMSInitiateResponse:Failed to parse the response, fmsInitiateResponse parser pointer is null");
				return retVal;
			}
			retVal = fmsInitiateResponse.LoadXml(response);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::HandleFMSInitiateResponse: Unable to load the response xml, returning false");
				return retVal;
			}
			// _DtmEvents is needed to report the online state change in both outcomes below, so
			// without it the reply is rejected before anything is changed.
			if (_DtmEvents == null)
			{
				Log.Error("FFDeviceDTMBase::HandleFMSInitiateResponse:DtmEvents pointer is null, returning false");
				return false;
			}
			// This reference comes from the FMS reply and is passed to the transaction manager;
			// _CommunicationReference keeps the value from the connect response.
			string cr = fmsInitiateResponse.GetCommunicationReference();
			if (string.IsNullOrEmpty(cr))
			{
				Log.Error("FFDeviceDTMBase::HandleFMSInitiateResponse:Communication Reference is null");
				SetOnlineSignalEvent();
				_ConnectionStatus = CommunicationStatus.NotConnected;
				OnFunctionChanged();
				_DtmState = DTMState.Online;
				_DtmEvents.OnOnlineStateChanged(_SystemTag,false);
				return false;
			}
			// From FMSInitiateDone on, HandleTransactionResponse sends every reply to the
			// transaction manager, so the manager is started right after the state changes.
			this._FFH1CommunicationState = FFH1CommunicationState.FMSInitiateDone;
			_TransactionManager.Start(cr, _FrameSchemaPath, _DataBaseConfiguration);
			this._ConnectionStatus = CommunicationStatus.Connected;
			// In normal connects device validation runs on a thread pool thread so this response
			// handler returns at once; for a read item list request the online signal is set here
			// instead.
			if (! _IsReadItemListRequest)
			{
				//validate device                
				ThreadPool.QueueUserWorkItem(ValidateDeviceThread);
			}
			else
			{
				SetOnlineSignalEvent();
				OnFunctionChanged();				
			}            
			_DtmEvents.OnOnlineStateChanged(_SystemTag,true);
			OnOnlineStateChanged(true);
		    return true;
		}

        /// <summary>
        /// Adapts ValidateDevice to the WaitCallback signature needed by
        /// ThreadPool.QueueUserWorkItem; the state argument is ignored.
        /// </summary>
        private void ValidateDeviceThread(object state)
        {
            base.ValidateDevice();
        }

        /// <summary>
		///Called to handle incoming messages.
		///   Normally this method is called in a separate thread used by IFdtMessage hosting object.
		///   This thread spends most of the time asleep and wakes up only when a message
		///   is received. A DTM should not assume that these incoming messages will come on the
		///   main thread, and therefore should not attempt to display UI messages as a result of
		///   receiving these messages.
		/// </summary>
		/// <param name="invokeID">
		///   This invoke id associated with this response. This tag should match one of the messages
		///   which were send to the communication interface from this class.
		/// </param>
		/// <param name="response"> Message     Response from the communication complete message is passed as the XML formatted document as Response to TransactionRequest. </param>
		/// <returns>None</returns>
		public override void HandleTransactionResponse(string invokeID, string response)
		{
			// Replies go to the handler for the current step; in NoIdentity, or any state not
			// listed, the reply is dropped.
			if (_FFH1CommunicationState == FFH1CommunicationState.FMSInitiateDone)
			{
				if (_TransactionManager == null)
				{
					Log.Error("FFDeviceDTMBase::HandleTransactionResponse:Failed to parse the response, Transaction Manager is null");
					return;
				}
				_TransactionManager.HandleTransactionResponse(invokeID, response);
			}
			else if (_FFH1CommunicationState == FFH1CommunicationState.SMIdentify)
			{
				HandleSMIdentityResponse(invokeID, response);
			}
			else if (_FFH1CommunicationState == FFH1CommunicationState.FMSInitiate)
			{
				HandleFMSInitiateResponse(invokeID, response);
			}

			// The response event is set after every routed or dropped reply, including handshake
			// replies, which wakes an ExecuteCommand call waiting on the most recently created
			// event.
			if (_WaitForResponse != null)
			{
				_WaitForResponse.Set();
			}
		}

		/// <summary>
		/// Prepares the request that disconnects the device.
		/// </summary>
		/// <returns>Disconnect Request Xml</returns>
		protected override string PrepareDisconnectRequest()
		{
			// Without the communication reference from the connect response there is nothing to
			// disconnect, so an empty request is returned.
			string disconnectRequestXml = string.Empty;
			if (string.IsNullOrEmpty(_CommunicationReference))
			{
				Log.Error("FFDeviceDTMBase::PrepareDisconnectRequest:Communication Reference is NULL. Disconnect not possible.Returning. ");
				return disconnectRequestXml;
			}
			string disconnectRequestResourcePath = GetResourcePath("GetDisconnectRequest");
			if (string.IsNullOrEmpty(disconnectRequestResourcePath))
			{
				Log.Error("FFDeviceDTMBase::PrepareDisconnectRequest:Failed to get DisConnection request xml resource path,returning empty connection request xml");
				return disconnectRequestResourcePath;
			}
			disconnectRequestResourcePath = "036D1691-387B-11D4-86E1-00E0987270B9\\" + disconnectRequestResourcePath;
			FFH1DisconnectRequest disconnectRequest = new FFH1DisconnectRequest(_FrameSchemaPath);
			if(! disconnectRequest.LoadFromFile(disconnectRequestResourcePath))
			{
				Log.Error("FFDeviceDTMBase::PrepareDisconnectRequest: Unable to load the DisconnectRequest Schema,returning empty Disconnect request xml");
				return disconnectRequestXml;
			}
			// The disconnect request carries the same reference that HandleDisconnectResponse
			// later compares against.
			if (! disconnectRequest.SetCommunicationReference(_CommunicationReference))
			{
				Log.Error("FFDeviceDTMBase::PrepareDisconnectRequest: Failed to set communicationReference attribute to xml, returning empty disconnectRequest xml");
				return disconnectRequestXml;
			}
			disconnectRequestXml = disconnectRequest.Build();

			return disconnectRequestXml;
		}


		/// <summary>
		/// Parses the disconnect reply and disposes of the transaction manager only when the reply
		/// carries the same communication reference used to connect. A communication error is
		/// reported to the frame and returns false.
		/// </summary>
		protected override bool HandleDisconnectResponse(string response)
		{
			FFH1DisconnectResponse disconnectResponse = new FFH1DisconnectResponse(_FrameSchemaPath);
			if (!disconnectResponse.LoadXml(response))
			{
				Log.Error(string.Format("FFDeviceDTMBase::HandleDisconnectResponse: Failed to load the DisconnectResponse xml resource {0}", response));
				return false;
			}

			string comError = disconnectResponse.GetCommunicationError();
			if (! string.IsNullOrEmpty(comError))
			{
				string errMsg = string.Format("Could not disconnect the device. \r\n Error String = {0}", comError);
				ReportErrorToFrame(errMsg);
				return false;
			}
			string cr = disconnectResponse.GetCommunicationReference();

			bool retVal = false;
			if (!string.IsNullOrEmpty(cr))
			{
				// An empty or different reference leaves the transaction manager in place and
				// returns false.
				if (_CommunicationReference == cr)
				{
					DisposeTransactionManager();
					retVal = true;
				}
			}
			if (! retVal)
				Log.Error("FFDeviceDTMBase::HandleDisconnectResponse:CommunicatioReference for DisconnectResponse is mismatch, failed to dispose the transaction manager");
			return retVal;
		}

		/// <summary>
		/// Handles to generate report information
		/// </summary>
		/// <param name="groupDefinition">Reference to Device Document Collection</param>
		/// <returns>Returns string containg report. if unable to generate report returns empty string.</returns>
		protected override string BuildPrintReport(PrintDefinition groupDefinition)
		{
			string xml = string.Empty;

			// The using block disposes of the print manager on every path, including when
			// Initialize fails.
			using (PrintManager printManager = new PrintManager(this))
			{
				// This resource path is passed without the GUID folder prefix used by the XML
				// templates.
				string resourceXmlPath = GetResourcePath("GetDocumentation");
				if (printManager.Initialize(resourceXmlPath))
				{
					xml = printManager.Build(groupDefinition);
				}
				else
					Log.Error("FFDeviceDTMBase::BuildPrintReport.Failed to initialize device dtm report.");
			}

			return xml;
		}

		/// <summary>
		/// Processes a request for device parameters and channel parameters.
		/// </summary>
		/// <param name="invokeId"></param>
		/// <param name="cancelToken"></param>
		protected override bool ProcessUploadRequest(string invokeId, CancellationToken cancelToken)
		{
			// Sets the in-progress flag first; CloseUploadDownloadRequest is called on every path
			// below that passes this point.
			_UploadDownloadInProgress = true;
			//this blocking call is required here because single transaction worker thread is there
			if(_ConnectionStatus != CommunicationStatus.Connected)
			{
				// When the DTM is already going online, the connect started elsewhere is waited on
				// instead of starting a second one.
				if (_DtmState != DTMState.GoingOnline)//If the DTM is in a connecting mode, it means that the communication is already handled
				{
					HandleSetCommunication();
					Log.Debug("FFDeviceDTMBase::ProcessUploadRequest: Initializing the communication");
				}
				WaitForOnlineSignalEvent();
			}

			// After waiting, a connection that is still missing is reported to the frame and
			// through OnUploadFinished with false, while the method itself returns true.
			if(_ConnectionStatus != CommunicationStatus.Connected)
			{
				Log.Error(string.Format("FFDeviceDTMBase::ProcessUploadRequest: Communication not estabilished, data exchange impossible!!!"));
				ReportErrorToFrame("Communication state is not set, data exchange impossible!!!");
				OnUploadFinished(invokeId,false);
				CloseUploadDownloadRequest();
				return true;
			}
			// A data set that cannot be locked ends the upload as failed and returns false, unlike
			// the connection failure above.
			if (!LockDataSet())
			{
				Log.Error(string.Format("FFDeviceDTMBase::ProcessUploadRequest: Unable to Lock DataSet, DataExchange not possible."));
				OnUploadFinished(invokeId,false);
				CloseUploadDownloadRequest();
				return false;
			}
			StartUpload(invokeId,cancelToken);

			CloseUploadDownloadRequest();
			return true;
		}

		/// <summary>
		/// Processes a request for downloading the device parameters and channel parameters.
		/// </summary>
		protected override bool ProcessDownloadRequest(string invokeId, CancellationToken cancelToken)
		{
			_UploadDownloadInProgress = true;
			//this blocking call is required here because single transaction worker thread is there
			if(_ConnectionStatus != CommunicationStatus.Connected)
			{
				// A connect already in progress is waited on first; a new connect is started only
				// if that attempt also leaves the DTM not connected.
				if (DTMState.GoingOnline == _DtmState)
				{
					WaitForOnlineSignalEvent();
				}
				if(_ConnectionStatus != CommunicationStatus.Connected)
				{
					Log.Debug("FFDeviceDTMBase::ProcessDownloadRequest: _EventOnline Reseted");
					HandleSetCommunication();
					WaitForOnlineSignalEvent();
				}
			}
			// Once release preparation has begun, the download is reported as finished
			// successfully and no data is written.
			if (_PrepareToReleaseCalled)
			{
				OnDownloadFinished(invokeId, true);
				CloseUploadDownloadRequest();
				return true;
			}

            if (_ConnectionStatus != CommunicationStatus.Connected)
			{
				Log.Error(string.Format("FFDeviceDTMBase::ProcessDownloadRequest: Communication not estabilished,Data exchange impossible!!!"));
				ReportErrorToFrame("Communication state is not set, data exchange impossible!!!");
				OnDownloadFinished(invokeId,false);
				CloseUploadDownloadRequest();
				return true;
			}

			// A cancelled download closes the request without calling OnDownloadFinished.
			if (cancelToken.IsCancellationRequested)
			{
				Log.Debug("FFDeviceDTMBase::ProcessDownloadRequest: Download operation cancelled by the user.");
				CloseUploadDownloadRequest();
				return true;	
			}

			StartDownload(invokeId,cancelToken);
			// After StartDownload returns, the data state is marked AllDataLoaded whatever
			// StartDownload did.
			_DtmDataState = DTMDataState.AllDataLoaded;

			CloseUploadDownloadRequest();
			return true;
		}
		/// <summary>
		/// Writes FoundationFieldbus specific  member
		/// variables to the stream
		/// </summary>
		/// <param name="persistManager">Reference to ISelfPersist,WritePersistManager object</param>
		protected override bool WriteToStream(WritePersistManager persistManager)
		{
			// Base fields are written first, then the FF fields in the same order and under the
			// same keys that ReadFromStream reads them; the first failed write stops the method.
			bool retVal = base.WriteToStream(persistManager);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::WriteToStream:Failed to write base parameters");
				return retVal;
			}
			retVal = persistManager.Write("NodeId",_NodeId);
			if(! retVal)
			{
				Log.Error("HartDeviceDTMBase::WriteToStream: Writing NodeId to Stream Persist Failed");
				return retVal;
			}
			retVal = persistManager.Write("ThisNode", _ThisNode);
			if(! retVal)
			{
				Log.Error("HartDeviceDTMBase::WriteToStream: Writing ThisNode to Stream Persist Failed");
				return retVal;
			}
			retVal = persistManager.Write("LinkID",_ThisLink);
			if(! retVal)
			{
				Log.Error("HartDeviceDTMBase::WriteToStream: Writing LinkID to Stream Persist Failed");
				return retVal;
			}
			retVal = persistManager.Write("SelectorID",_Selector);
			if(! retVal)
			{
				Log.Error("HartDeviceDTMBase::WriteToStream: Writing SelectorID to Stream Persist Failed");
				return retVal;
			}
			retVal = persistManager.Write("DeviceID", _DeviceID);
			if(! retVal)
			{
				Log.Error("HartDeviceDTMBase::WriteToStream: Writing DeviceID to Stream Persist Failed");
				return retVal;
			}
			retVal = persistManager.Write("DeviceTag",_DeviceTag);
			if(! retVal)
			{
				Log.Error("HartDeviceDTMBase::WriteToStream: Writing DeviceTag to Stream Persist Failed");
				return retVal;
			}
			// PdTag is the last key, so a true result means every field was written.
			retVal = persistManager.Write("PdTag", _PdTag);
			if(! retVal)
			{
				Log.Error("HartDeviceDTMBase::WriteToStream: Writing DeviceTag to Stream Persist Failed");
				return retVal;
			}
			return retVal;
		}


		/// <summary>
		/// Reads FoundationFieldbus specific  member
		/// variables to the stream
		/// </summary>
		/// <param name="persistManager">Reference to ISelfPersist,ReadPersistManager object</param>
		protected override bool ReadFromStream(ReadPersistManager persistManager)
		{
			// Base fields are read first, as WriteToStream wrote them. A read failure stops the
			// method, but a failed integer parse is only logged and reading goes on.
			bool retVal = base.ReadFromStream(persistManager);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream: Reading failed for persistManager");
				return retVal;
			}
			object value = null;
			retVal = persistManager.Read("NodeId", ref value);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Reading NodeId parameter from Stream Persist Failed");
				return retVal;
			}
			// int.TryParse sets the field to 0 when parsing fails. For example, a stored "abc"
			// gives _NodeId 0, which then loses to any positive _ThisNode.
			retVal = int.TryParse(value.ToString(), out _NodeId);
			if (!retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Failed to parse NodeId value");
			}

			// The same value variable is reused for each read, so every key has to be read
			// successfully before the value is used.
			retVal = persistManager.Read("ThisNode",ref value);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Reading ThisNode parameter from Stream Persist Failed");
				return retVal;
			}
			retVal = int.TryParse(value.ToString(), out _ThisNode);
			if (!retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Failed to parse ThisNode value");
			}

			retVal = persistManager.Read("LinkID",ref value);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Reading LinkID parameter from Stream Persist Failed");
				return retVal;
			}
			retVal = int.TryParse(value.ToString(), out _ThisLink);
			if (!retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Failed to parse LinkID value");
			}

			retVal = persistManager.Read("SelectorID", ref value);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Reading SelectorID parameter from Stream Persist Failed");
				return retVal;
			}
			retVal = int.TryParse(value.ToString(), out _Selector);
			if (!retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Failed to parse SelectorID value");
			}

			retVal = persistManager.Read("DeviceID", ref value);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Reading SelectorID parameter from Stream Persist Failed");
				return retVal;
			}
			// Device id and the tags are kept as strings, so they need no parsing.
			this._DeviceID = value.ToString();

			retVal = persistManager.Read("DeviceTag",ref value);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Reading DeviceTag parameter from Stream Persist Failed");
				return retVal;
			}
			this._DeviceTag = value.ToString();

			retVal = persistManager.Read("PdTag", ref value);
			if(! retVal)
			{
				Log.Error("FFDeviceDTMBase::ReadFromStream:Reading PdTag parameter from Stream Persist Failed");
				return retVal;
			}
			// The result of the PdTag read is the return value, so an integer parse failure
			// earlier does not make the method fail.
			this._PdTag = value.ToString();
			return retVal;
		}
		
		/// <summary>
		/// Compares two parameter documents by loading both with the offline device configuration,
		/// flattening each into a name-to-value dictionary and passing both to
		/// CompareDtmParameters. A document that fails to load makes the result false.
		/// </summary>
		protected override bool HandleOfflineCompare(string currentParameterXml, string otherParameterXml)
		{
			bool result = false;
			FFDTMParameter currentDtmParameter = new FFDTMParameter(_FrameSchemaPath,_FdtReleaseVersion,_OfflineDevice.FDADeviceConfiguration);
			result = currentDtmParameter.LoadXml(currentParameterXml);
			if(! result)
			{
				Log.Error("FFDeviceDtmBase::HandleOfflineCompare:Failed to load the currentDtmParameter xml");
				return result;
			}
			FFDTMParameter otherDtmParameter = new FFDTMParameter(_FrameSchemaPath,_FdtReleaseVersion,_OfflineDevice.FDADeviceConfiguration);
			result = otherDtmParameter.LoadXml(otherParameterXml);
			if(! result)
			{
				Log.Error("FFDeviceDtmBase::HandleOfflineCompare:Failed to load the currentDtmParameter xml");
				return result;
			}
			Dictionary<string, string> compareDictCurrent = GetDtmParameter(currentDtmParameter);
			if (compareDictCurrent.Count <= 0)
			{
				Log.Error(string.Format("FFDeviceDtmBase::HandleOfflineCompare:Identification parameters are not available in the current dtm parameter xml of systemTag {0}", _SystemTag));
				return result;
			}

			Dictionary<string, string> compareDictOther = GetDtmParameter(otherDtmParameter);
			if (compareDictCurrent.Count <= 0)
			{
				Log.Error("FFDeviceDtmBase::HandleOfflineCompare:Identification parameters are not available in the other dtm parameter xml");
				return result;
			}

			result = CompareDtmParameters(compareDictCurrent, compareDictOther);
			return result;
		}

		/// <summary>
		/// Builds the dictionary of values compared offline: the exported variables plus fixed
		/// identification keys. A null parameter object gives an empty dictionary.
		/// </summary>
		private Dictionary<string, string> GetDtmParameter(FFDTMParameter dtmParameter)
		{
			Dictionary<String, String> compareDict = new Dictionary<string, string>();
			if (dtmParameter == null)
				return compareDict;

			// The exported variables dictionary is used directly and the fixed keys are added to
			// it; Dictionary.Add throws if an exported variable already uses a name such as
			// "DeviceTag".
			compareDict = dtmParameter.GetExportedVariables();

			compareDict.Add("DeviceTag", dtmParameter.DeviceTag);
			// Numbers are compared as their default decimal strings, for example NodeID 20 becomes
			// "20".
			compareDict.Add("NodeId", dtmParameter.NodeID.ToString());
			compareDict.Add("PdTag", dtmParameter.PDTag);
			compareDict.Add("ManufacturerId", dtmParameter.ManufacturerId);
			compareDict.Add("DeviceTypeID", dtmParameter.DeviceTypeID);
			compareDict.Add("ThisNode", dtmParameter.ThisNode.ToString());
			compareDict.Add("ThisLink", dtmParameter.ThisLink.ToString());
			compareDict.Add("VfdSelector", dtmParameter.VfdSelector.ToString());
			compareDict.Add("DTMStorageState", dtmParameter.DTMStorageState);
			compareDict.Add("SMIBDeviceID", dtmParameter.SMIBDeviceID);
			return compareDict;
		}


		/// <summary>
		/// Creates a command to be sent to the communications framework.
		/// </summary>
		/// <param name="query">A object invoking this function. </param>
		/// <returns>A async result. </returns>
		public override AsyncQueryResult ExecuteCommand(IChannelQuery query)
		{
			if (query == null)
			{
				Log.Error("DeviceDTMBase::ExecuteCommand: IChannelQuery pointer is Null.");
				return null;
			}
			// The result object is attached to the query before anything else, so code holding the
			// query can reach the same result object.
			AsyncQueryResult result = new AsyncQueryResult();
			query.AsyncResult = result;
			// With no transaction manager, which is the case before a connect response succeeds, a
			// completed result with a communication error status is returned at once, without
			// waiting.
			if (_TransactionManager == null)
			{
				result.Response.StatusCode = StatusCode.BadUnknownResponse;
				result.Response.Data = null;
				result.IsCompleted = true;
				result.Response.DiagnosticInfo = new DiagnosticInfo()
				{
					StatusCode = StatusCode.BadCommunicationError,
					AdditionalInfo = "No Connection"
				};
				return result;
			}
			// A new event is created for each call and stored in the shared field before Enqueue,
			// so a reply that arrives quickly still finds the event to set.
			AutoResetEvent waitForResponse = new AutoResetEvent(false);
			_WaitForResponse = waitForResponse;
			// When Enqueue fails, the result is marked completed with a communication error, and
			// the wait below still runs.
			if (!_TransactionManager.Enqueue(query))
			{
				result.Response.StatusCode = StatusCode.BadUnknownResponse;
				result.Response.Data = null;
				result.IsCompleted = true;
				result.Response.DiagnosticInfo = new DiagnosticInfo()
				{
					StatusCode = StatusCode.BadCommunicationError,
					AdditionalInfo = "No Connection"
				};
			}
			//this blocking call is required because single transaction worker thread is there
			waitForResponse.WaitOne(Convert.ToInt32(_FFCommunicationTimeout));
			return result;
		}

	}
}

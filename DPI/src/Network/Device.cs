using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Localization;
using SOLRELIO.RTSACP.XML;
using SOLRELIO.UI;

namespace SOLRELIO.Network
{
	/// <summary>
	/// The base class that all device implementations inherit from.
	/// </summary>
	public class Device : SOLRELIO.Core.SOLRELIOBase
	{
		/// <summary>
		/// Subclasses read and write these fields directly, bypassing the property setters. Only
		/// DeviceCommunicationStatus raises a change notification.
		/// </summary>
		protected int _DeviceStatus;
		protected IDataSource _DataSource;
		protected IResourceProvider _ResourceProvider;
		protected string _FDADeviceConfigurationPath;
		protected string _DeviceRegisterMappingPath; //xml file which contains FDA Name to Register Mapping.
		protected string _RegisterMappingFileName; //xml file name which contains FDA Name to Register Mapping.
		protected string _RegisterMappingSchemaFileName;
		protected FDADeviceConfiguration _FDADeviceConfiguration;
		protected int _DeviceCommunicationStatus;
        protected string _ReportTemplateFilePath;

        /// <summary>
        /// Lock object for _DeviceCommunicationStatus. The property reads and writes that field
        /// only while holding it.
        /// </summary>
        private Object _DeviceCommunicationStatusObjact = new Object();

        public IControlFactory ControlFactory { get; set; } 

        #region Device control properties 
		/// <summary>
		/// Gets/sets the orginal data source used by this device.
		/// </summary>
		public IDataSource DataSource
		{
			get { return _DataSource; }
			set { _DataSource = value; }
		}

		/// <summary>
		/// Gets the description of the device.
		/// </summary>
		/// <value>The description.</value>
		public DeviceIdentity Identity
		{
			get
			{
				// A device constructed with a null data source has no identity. Callers must check
				// for null, as InitializeDeviceConfiguration does.
				if (DataSource == null)
				{
					return null;
				}

				return DataSource.Identity;
			}
		}

		/// <summary>
		/// Gets/sets the global resource provider that provides access to resources such as localized(language) text and device icons.
		/// </summary>
		public IResourceProvider ResourceProvider
		{
			get { return _ResourceProvider; }
			set { _ResourceProvider = value; }
		}

		#endregion

		#region Device Common Properties

        /// <summary>
        /// Device ID,
        /// </summary>
        public string DeviceID
        {
            // Reads through DataSource.Identity directly, so a data source with an identity must
            // be set before this is called.
            get { return this.DataSource.Identity.DeviceID; }
        }
      
		/// <summary>
		/// FDADeviceConfigurationPath property
		/// </summary>
		public string FDADeviceConfigurationPath
		{
			get { return _FDADeviceConfigurationPath; }
			set { _FDADeviceConfigurationPath = value; }
		}
		/// <summary>
		/// DeviceRegisterMappingPath property
		/// </summary>
		public string DeviceRegisterMappingPath
		{
			get { return _DeviceRegisterMappingPath; }
			set { _DeviceRegisterMappingPath = value; }
		}

		/// <summary>
		/// RegisterMappingFileName property
		/// </summary>
		public string RegisterMappingFileName
		{
			get { return _RegisterMappingFileName; }
			set { _RegisterMappingFileName = value; }
		}

		/// <summary>
		/// RegisterMappingSchemaFileName property
		/// </summary>
		public string RegisterMappingSchemaFileName
		{
			get { return _RegisterMappingSchemaFileName; }
			set { _RegisterMappingSchemaFileName = value; }
		}
        /// <summary>
        /// FDADeviceConfiguration property
        /// </summary>
        public FDADeviceConfiguration FDADeviceConfiguration
        {
            get { return _FDADeviceConfiguration; }
            set { _FDADeviceConfiguration = value; }
        }

		/// <summary>
		/// Device Communication Status
		/// </summary>
		public int DeviceCommunicationStatus
		{
            get
            {
                lock (_DeviceCommunicationStatusObjact)
                {
                    // Reads under the same lock as the setter, so a reader on another thread waits
                    // until a set and its notification have finished.
                    return _DeviceCommunicationStatus;
                }
            }
            set
            {
                lock (_DeviceCommunicationStatusObjact)
                {
                    _DeviceCommunicationStatus = value;
                    // The change notification is raised while the lock is held. Monitor locks are
                    // re-entrant, so a handler may read the property again on the same thread.
                    base.OnPropertyChanged("DeviceCommunicationStatus");
                }
            }
		}

        /// <summary>
        /// Report Template File Path
        /// </summary>
        public string ReportTemplateFilePath
        {
            get { return _ReportTemplateFilePath; }
            set { _ReportTemplateFilePath = value; }
        }
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="Device"/> class.
		/// </summary>
		/// <param name="dataSource">The data source.</param>
		public Device(IDataSource dataSource)
		{
            // The data source may be null here. Identity, the context-only Read overload and the
            // communication status methods tolerate that.
            _DataSource = dataSource;
		    // Each device creates its own resource provider and disposes it in Dispose.
		    _ResourceProvider = new ResourceProvider();
		}

		/// <summary>
		/// Method to read the value for the itemToRead using the default OperationContext.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="itemToRead">The item to read.</param>
		/// <param name="resultValue">The result value.</param>
		/// <param name="diagnosticInfo">The diagnostic info.</param>
		/// <returns></returns>
		public StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
		{
			// These arrays are replaced by the out arguments of the collection Read; they only
			// satisfy definite assignment.
			ItemValueResult[] results = new ItemValueResult[1];
			DiagnosticInfo[] diagnosticInfos = new DiagnosticInfo[1];
			// Pre-set to Bad so that an empty result array from the data source still leaves the
			// caller a Bad result named after the item.
			resultValue = new ItemValueResult(itemToRead.Name);
			resultValue.StatusCode = StatusCode.Bad;
			diagnosticInfo = new DiagnosticInfo();
			diagnosticInfo.StatusCode = StatusCode.Bad;
			ItemCollection itemCollection = new ItemCollection();
			itemCollection.Add(itemToRead);
			// Overload resolution picks the private collection Read, which tolerates a null data
			// source.
			StatusCode rc = Read(context, itemCollection, out results, out diagnosticInfos);

			// With an empty array the Bad defaults stay in place.
			if (results.Length > 0)
			{
				// Only the first element is kept. The collection holds just itemToRead, so any
				// further entries are dropped.
				resultValue = results[0];
			}

			if (diagnosticInfos.Length > 0)
			{
				diagnosticInfo = diagnosticInfos[0];
			}

			// rc is returned as the data source gave it. It is not checked against the status of
			// the result or diagnostic kept above.
			return rc;
		}

		/// <summary>
		/// Same as the overload above, but the data source is also given addressToRead.
		/// </summary>
		public StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo, int addressToRead)
		{
			// Same steps as the overload above. These arrays are replaced by the out arguments of
			// the address Read.
			ItemValueResult[] results = new ItemValueResult[1];
			DiagnosticInfo[] diagnosticInfos = new DiagnosticInfo[1];
			resultValue = new ItemValueResult(itemToRead.Name);
			resultValue.StatusCode = StatusCode.Bad;
			diagnosticInfo = new DiagnosticInfo();
			diagnosticInfo.StatusCode = StatusCode.Bad;
			ItemCollection itemCollection = new ItemCollection();
			itemCollection.Add(itemToRead);
			// This path needs a data source. The private address overload calls it with no null
			// check, so a null data source throws here instead of leaving the Bad defaults.
			StatusCode rc = Read(context, itemCollection, out results, out diagnosticInfos, addressToRead);

			if (results.Length > 0)
			{
				resultValue = results[0];
			}

			if (diagnosticInfos.Length > 0)
			{
				diagnosticInfo = diagnosticInfos[0];
			}

			return rc;
		}

		private StatusCode Read(OperationContext context, ItemCollection itemCollection, out ItemValueResult[] results, out DiagnosticInfo[] di)
		{
			// With no data source the arrays are empty. The single-item Read then keeps its Bad
			// defaults.
			if (_DataSource == null)
			{
				// The log source is the assembly name, declaring type and method name joined by
				// dots, for example "Asm.Device.Read".
				Log.Error(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), ": _DataSource is null");
				results = new ItemValueResult[0];
				di = new DiagnosticInfo[0];
				return StatusCode.Bad;
			}
			// The data source assigns both out arrays. Their lengths decide whether the
			// single-item Read keeps its Bad defaults.
			return _DataSource.Read(context, itemCollection, out results, out di);
		}

		private StatusCode Read(OperationContext context, ItemCollection itemCollection, out ItemValueResult[] results, out DiagnosticInfo[] di, int addressToRead)
		{
			// Requires _DataSource to be set before it is called.
			return _DataSource.Read(context, itemCollection, out results, out di, addressToRead);
		}

		/// <summary> 
		/// Method to write the value for the itemToWrite using the default OperationContext.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="itemToWrite">The item to write.</param>
		/// <param name="result">The result.</param>
		/// <param name="diagnosticInfo">The diagnostic info.</param>
		/// <returns></returns>
		public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
		{
			// All Write overloads forward to the data source, so _DataSource must be non-null.
			// They are virtual so device classes can change write handling.
			return _DataSource.Write(context, itemToWrite, out result, out diagnosticInfo);
		}

        /// <summary>
        /// Method to write the value for the itemToWrite using the default OperateionContext. Along with the show write progress
        /// Operateion button is a  new parameter
        /// </summary>
        /// <param name="context"></param>
        /// <param name="showWriteProgress"></param>
        /// <param name="itemToWrite"></param>
        /// <param name="result"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public virtual StatusCode Write(OperationContext context, bool showWriteProgress, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            return _DataSource.Write(context, itemToWrite, out result, out diagnosticInfo);
        }

		/// <summary> 
		/// Method to write the value for the itemToWrite using the default OperationContext.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="itemToWrite">The item to write.</param>
		/// <param name="result">The result.</param>
		/// <param name="diagnosticInfo">The diagnostic info.</param>
		/// <returns></returns>
		public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo, int addressToWrite)
		{
			return _DataSource.Write(context, itemToWrite, out result, out diagnosticInfo, addressToWrite);
		}

        /// <summary>
        ///  Write with Show write progress operation    
        /// </summary>
        /// <param name="context"></param>
        /// <param name="showWriteProgress"></param>
        /// <param name="itemToWrite"></param>
        /// <param name="result"></param>
        /// <param name="diagnosticInfo"></param>
        /// <param name="addressToWrite"></param>
        /// <returns></returns>
        public virtual StatusCode Write(OperationContext context, bool showWriteProgress, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo, int addressToWrite)
        {
            return _DataSource.Write(context, itemToWrite, out result, out diagnosticInfo, addressToWrite);
        }

        /// <summary> 
		/// Method to write the value for the itemToWrite using the default OperationContext.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="itemToWrite">The item to write.</param>
		/// <param name="result">The result.</param>
		/// <param name="diagnosticInfo">The diagnostic info.</param>
		/// <returns></returns>
		public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out byte[] result, out DiagnosticInfo diagnosticInfo)
		{
			return _DataSource.Write(context, itemToWrite, out result, out diagnosticInfo);
		}

        /// <summary>
        /// Write to device FC:100 message.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="RequestMsgId"></param>
        /// <param name="ProgramType"></param>
        /// <param name="result"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public virtual StatusCode WriteFC100(OperationContext context, int RequestMsgId, int ProgramType, ref FWDResponseResult result, out DiagnosticInfo diagnosticInfo)
        {
            // result is passed by ref, so the data source works on the caller's FWDResponseResult
            // instance.
            return _DataSource.WriteFC100(context, RequestMsgId, ProgramType, ref result, out diagnosticInfo);
        }
        /// <summary>
        /// Write FC100Upgrade
        /// </summary>
        /// <param name="context"></param>
        /// <param name="RequestMsgId"></param>
        /// <param name="loadBlock"></param>
        /// <param name="nextAddress"></param>
        /// <param name="dummyOperation"></param>
        /// <param name="IsApplicationupgrade"></param>
        /// <param name="result"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public virtual StatusCode WriteFC100Upgrade(OperationContext context, int RequestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool IsApplicationupgrade, ref FWDResponseResult result, out DiagnosticInfo diagnosticInfo)
        {
            // All upgrade parameters go to the data source unchanged. Sequencing of blocks and
            // addresses is left to the caller.
            return _DataSource.WriteFC100Upgrade(context, RequestMsgId, loadBlock, nextAddress, dummyOperation, IsApplicationupgrade, ref result, out diagnosticInfo);
        }

        /// <summary>
        /// Load FDA configuration from xml file
        /// </summary>
        public virtual void InitializeDeviceConfiguration()
        {
            try
            {
                // The configuration object is created before Load. If Load throws,
                // _FDADeviceConfiguration is still non-null, and the catch below swallows the
                // error.
                _FDADeviceConfiguration = new FDADeviceConfiguration();
                _FDADeviceConfiguration.Load(_FDADeviceConfigurationPath);
               //To set current user level which is passed by CM.
                if (Identity != null && Identity.DeviceModel.Equals("RTS"))
                {
                    // Identity is non-null only when a data source is set, so _DataSource can be
                    // dereferenced here without its own check.
                    if (_DataSource.ConnectionProperties.ContainsKey("USER_LEVEL")) // This If case is true only in case of RTSACP
                    {
                        XML_Operation xmlOper = new XML_Operation();

                        // The mapping path is plain concatenation onto the assembly directory, so
                        // _DeviceRegisterMappingPath must begin with a separator. For example
                        // "<dir>" + "\Map" gives "<dir>\Map".
                        string RegisterMapFilePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + _DeviceRegisterMappingPath;
                        // The mapping may be null or have no parameters. That is checked only
                        // before the mapping step below.
                        RegisterMapping registerMapping = xmlOper.LoadDataFromXML(RegisterMapFilePath, _RegisterMappingFileName, _RegisterMappingSchemaFileName);

                        // int.Parse throws on a non-numeric USER_LEVEL. Then neither
                        // FindAllFDAElements nor the mapping step runs, but the loaded
                        // configuration is kept.
                        ModifyFDAxml.CurrentUserLevel = int.Parse(_DataSource.ConnectionProperties["USER_LEVEL"]);
                        // This entry is written only when USER_LEVEL parsed as an integer.
                        Log.Info(MethodBase.GetCurrentMethod().DeclaringType.Name + ". Your preferred user level is: '" + ModifyFDAxml.CurrentUserLevel.ToString() + "'");

                        // Runs whenever USER_LEVEL is present; the register mapping step below
                        // additionally needs a non-empty mapping.
                        ModifyFDAxml.FindAllFDAElements(_FDADeviceConfiguration);

                        //If there is no register missing in hardware, then base FDA.xml is used to load RTSACP device.
                        // that is why condition check for registerMapping != null is added
                        // Call this only the if mapping exists:  This method of finding registers is not supported by all the devices.
                        if (registerMapping != null && registerMapping.Parameters != null && registerMapping.Parameters.Length != 0)
                        {
                            ModifyFDAxml.ModifyFDAVariableAttribute(registerMapping.Parameters);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here and is only logged. Callers cannot tell from the return
                // that loading failed.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Concat(Assembly.GetExecutingAssembly().GetName().Name, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name), "Failed to load FDA device configuration file" + _FDADeviceConfigurationPath, ex);
            }
        }

        /// <summary>
        /// Writes an audit log entry.
        /// </summary>
        /// <param name="eventInfo"></param>
        /// <param name="eventCategory"></param>
        /// <param name="tag"></param>
        /// <param name="userName"></param>
        public virtual void AuditLogEntry(string eventInfo, EventCategories eventCategory , string tag = "", string userName = "" )
        {
            // Log.AuditLog takes the user name first, the reverse of this method's parameter
            // order.
            Log.AuditLog(userName, tag, eventInfo , eventCategory);
        }

        /// <summary>
        /// Method to Set the communication Status of Device
        /// </summary>
        /// <param name="status"></param>
        public virtual void SetCommunicationStatus(int status)
        {
            // Without a data source, setting the status does nothing.
            if (_DataSource != null)
            {
                _DataSource.SetCommunicationStatus(status);
            }
        }

        /// <summary>
        /// Method to get the communication Status of Device
        /// </summary>
        public virtual int GetCommunicationStatus()
        {
            if (_DataSource != null)
            {
                return _DataSource.GetCommunicationStatus();
            }

            // With no data source the status reported is a fixed 1.
            return 1;
        }
		/// <summary>
		/// Public entry point. The cleanup itself is in the Dispose(bool) override below.
		/// </summary>
		public void Dispose()
		{
            Dispose(true);
            // Dispose(true) has already released the owned objects, so finalization is suppressed
            // to keep cleanup from running a second time.
            System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Method for device clean up responsibilities
		/// </summary>
		/// <param name="isDisposable"></param>
		protected override void Dispose(bool isDisposable)
		{
			// With false, only the collection call below runs, and owned objects are not touched.
			if (isDisposable)
			{
				// Each owned object is nulled after disposal, so a second Dispose skips it.
				if (_ResourceProvider != null)
				{
					// The provider disposed here is whatever ResourceProvider holds at this point,
					// including one assigned from outside after construction.
					_ResourceProvider.Dispose();
					_ResourceProvider = null;
				}

                if (_FDADeviceConfiguration != null)
                {
                    _FDADeviceConfiguration.Dispose();
                    _FDADeviceConfiguration = null;
                }
				// Any data source assigned through the DataSource property is also disconnected
				// and disposed here, so a data source used elsewhere is closed along with this
				// device.
				if (_DataSource != null)
				{
					// The data source is disconnected before it is disposed.
					_DataSource.Disconnect();
					_DataSource.Dispose();
					_DataSource = null;
				}
			}
			// Runs on every call, whatever isDisposable is, even when an earlier Dispose already
			// released everything above.
			System.GC.Collect();
		}
	}
}

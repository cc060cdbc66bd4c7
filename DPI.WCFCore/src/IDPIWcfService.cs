using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;

namespace SOLRELIO.WCFCore
{
    /// <summary />
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IDPIWcfServiceCallBack))]
    public interface IDPIWcfService : IDisposable
    {
        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo Connect(WcfOperationContext context, string connectionString, out string connectionID);

        /// <summary />
        [OperationContract]
        bool IsConnectionInProgress(string connectionID);

        /// <summary />
        [OperationContract]
        void StopConnection(string connectionID);

        /// <summary />
        [OperationContract]
        void DisconnectClient(string userName);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfoCollection GetConnectionErrors(string connectionID);

        /// <summary />
        [OperationContract]
        WcfStatusCode Poll(string connectionString, out string pollingID);

        /// <summary />
        [OperationContract]
        void Stop(string pollingID);

        /// <summary />
        [OperationContract]
        bool IsPollingInProgress(string pollingID);

        /// <summary />
        [OperationContract]
        int GetCurrentPollAddress(string pollingID);

        /// <summary />
        [OperationContract]
        string GetCurrentPollDevice(string pollingID);

        /// <summary />
        [OperationContract]
        List<string> GetDeviceList(string pollingID);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfoCollection GetPollingErrors(string pollingID);

        /// <summary />
        [OperationContract]
        List<string> GetPolledDeviceList(string connectionString = "");

        /// <summary />
        [OperationContract]
        void RemoveDevices(string port);

        /// <summary />
        [OperationContract]
        int GetMuxCount(string pollingID);

        /// <summary />
        [OperationContract]
        void UpdateProgress(string pollingID, bool progress);

        /// <summary />
        [OperationContract]
        WcfStatusCode Reset(string connectionString);

        /// <summary />
        [OperationContract]
        void UpdateDeviceTag(string port, Object value);

        #region Read

        /// <summary />
        [OperationContract(Name = "ReadObjectItemCollection")]
        WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfObjectItemCollection objectItemsToRead, out WcfItemValueResultCollection values, out WcfDiagnosticInfoCollection diagnosticInfo);
        /// <summary />
        [OperationContract(Name = "ReadItemCollection")]
        WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItemCollection itemsToRead, out WcfItemValueResultCollection values, out WcfDiagnosticInfoCollection diagnosticInfo);

        /// <summary />
        [OperationContract(Name = "ReadItemCollectionWithAddress")]
        WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItemCollection itemsToRead, out WcfItemValueResultCollection values, out WcfDiagnosticInfoCollection diagnosticInfo, int addressToRead);
        /// <summary />
        [OperationContract(Name = "ReadItemArray")]
        WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItemCollection itemsToRead, out WcfItemValueResult[] values, out WcfDiagnosticInfo[] diagnosticInfos);

        /// <summary />
        [OperationContract(Name = "ReadItem")]
        WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItem itemToRead, out WcfItemValueResult resultValue, out WcfDiagnosticInfo diagnosticInfo);

        #endregion

        #region
        /// <summary />
        [OperationContract(Name = "WriteObjectItemCollection")]
        WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfObjectItemCollection objectItemsToRead, out WcfItemValueResultCollection values, out WcfDiagnosticInfoCollection diagnosticInfo);

        /// <summary />
        [OperationContract(Name = "WriteItemArrayWithAddress")]
        WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValueCollection itemsToWrite, ref WcfItemResult[] results, ref WcfDiagnosticInfo[] diagnosticInfos, int addressToWrite);
        /// <summary />
        [OperationContract(Name = "WriteItemArray")]
        WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValueCollection itemsToWrite, ref WcfItemResult[] results, ref WcfDiagnosticInfo[] diagnosticInfos);

        /// <summary />
        [OperationContract(Name = "WriteFC100ItemArray")]
        WcfStatusCode WriteFC100(string connectionID, WcfOperationContext context, int RequestMsgId, int ProgramType, ref FWDResponseResult results, ref WcfDiagnosticInfo[] diagnosticInfos);

        /// <summary>
        /// Overloaded operations on this contract each carry their own Name, because WCF requires
        /// unique operation names and rejects the contract at load time otherwise. This
        /// firmware-upgrade call takes one load block per call along with the address for the next
        /// one, so a caller sends the image as a sequence of calls over the same connectionID. The
        /// results and diagnostics are passed by ref, which makes WCF send the caller's values to
        /// the service and copy the service's values back into them. Because the contract sets
        /// SessionMode.Required, every call in that sequence must go through one session-capable
        /// binding, and a duplex client has to supply an IDPIWcfServiceCallBack implementation.
        /// </summary>
        [OperationContract(Name = "WriteFC100UpgradeItemArray")]
        WcfStatusCode WriteFC100Upgrade(string connectionID, WcfOperationContext context, int RequestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool _isApplicationupgrade, ref FWDResponseResult results, ref WcfDiagnosticInfo[] diagnosticInfos);
        /// <summary />
        [OperationContract(Name = "WriteItem")]
        WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValue itemToWrite, out WcfItemResult result, out WcfDiagnosticInfo diagnosticInfo);

        /// <summary />
        [OperationContract(Name = "WriteItemWithAddress")]
        WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValue itemToWrite, out WcfItemResult result, out WcfDiagnosticInfo diagnosticInfo, int addressToWrite);

        /// <summary />
        [OperationContract(Name = "WriteItemWithResult")]
        WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValue itemToWrite, out Byte[] result, out WcfDiagnosticInfo diagnosticInfo);

        /// <summary />
        [OperationContract(Name = "WriteFC100Item")]
        WcfStatusCode WriteFC100(string connectionID, WcfOperationContext context, int RequestMsgId, int ProgramType, ref FWDResponseResult result, out WcfDiagnosticInfo diagnosticInfo);

        /// <summary />
        [OperationContract(Name = "WriteFC100UpgradeItem")]
        WcfStatusCode WriteFC100Upgrade(string connectionID, WcfOperationContext context, int RequestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool _isApplicationupgrade, ref FWDResponseResult result, out WcfDiagnosticInfo diagnosticInfo);

        /// <summary>
        /// slaveAddress and numOfReg are bytes, so each is limited to 0 through 255. startReg is a
        /// signed short, so register numbers above 32767 only fit as negative values; for example,
        /// register 40000 would be sent as -25536. regData is a separate array whose length is not
        /// tied to numOfReg by this signature. Diagnostics come back as a collection, so one call
        /// can report several problems.
        /// </summary>
        [OperationContract(Name = "WriteFWDItem")]
        WcfStatusCode WriteFWDownloadItems(string connectionID, WcfOperationContext context, byte slaveAddress, short startReg, byte numOfReg, int[] regData, out WcfDiagnosticInfoCollection diagnosticInfo);

        #endregion

        /// <summary />
        [OperationContract]
        void DisconnectDevice(string connectionID);

        /// <summary />
        [OperationContract]
        int GetCommunicationStatus(string connectionID);

        /// <summary />
        [OperationContract]
        void SetCommunicationStatus(string connectionID, int status);

        /// <summary />
        [OperationContract]
        void CancelChannelRequests(string connectionID, Guid sessionID);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo IsComPortFree(string connectionString);

        /// <summary />
        [OperationContract]
        object GetRegisterValue(string connectionID, byte[] dataArray, string dataType);

        #region
        /// <summary>
        /// This method starts the execution of Task
        /// </summary>
        /// <param name="connectionID">Register connectionID</param>
        /// <param name="taskName">Name of the TaskExecuted</param>
        /// <returns></returns>

        [OperationContract]
        WcfDiagnosticInfo ExecuteTask(string connectionID, string taskName);
        /// <summary>
        /// This method starts the execution of Task
        /// </summary>
        /// <param name="connectionID">Register connectionID</param>
        /// <param name="taskName">Name of the TaskExecuted</param>
        /// <param name="exportFile">The exported file Path</param>
        /// <returns></returns>
        [OperationContract]
        WcfDiagnosticInfo TaskExecute(string connectionID, string taskName,string exportFile);

        /// <summary>
        /// This method starts the execution of GSV/OnlineUpgradea Job
        /// </summary>
        /// <param name="connectionID"> Register connectionID</param>
        /// <param name="taskName">Name of the TaskExecuted</param>
        /// <param name="IsExtractDeviceInfo">the flag which defines
        ///  that we neef to call extarctDeviceInfo method or not.</param>
        /// <returns>returns diagnostic information for the started Task.</returns>
        [OperationContract(Name = "ExecuteTaskWithFlag")]
        WcfDiagnosticInfo ExecuteTask(string connectionID, string taskName, bool IsExtractDeviceInfo);

        /// <summary>
        /// Returns the Task associated result
        /// </summary>
        /// <param name="connectionID">Register connection ID</param>
        /// <param name="taskID">Unique ID for Task</param>
        /// <returns></returns>
        [OperationContract(Name = "GetData")]
       
        object GetData(string connectionID, string taskID);

        /// <summary>
        /// Returns the Task associated result
        /// </summary>
        /// <param name="connectionID">Register connections ID</param>
        /// <param name="taskID">Task Id for Task</param>
        /// <param name="startingIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        [OperationContract(Name = "GetDataChunck")]
        object GetData(string connectionID, string taskID, int startingIndex, int length);

        /// <summary>
        /// Returns the length of the Task data
        /// </summary>
        /// <param name="connectionID">Register connectionID</param>
        /// <param name="taskID">Task Id for Task</param>
        /// <returns></returns>
        [OperationContract]
        int GetDataLength(string connectionID, string taskID);

        /// <summary>
        /// Get the status of the Task.
        /// </summary>
        /// <param name="connectionID">Register connectionID</param>
        /// <param name="taskID">Task Id for Task</param>
        /// <returns></returns>
        [OperationContract]
        WcfSOLRELIOTaskStatus GetTaskStatus(string connectionID, string taskID);

        /// <summary>
        /// GetTask
        /// </summary>
        /// <param name="connectionID"></param>
        /// <param name="taskID"></param>
        /// <returns></returns>
        [OperationContract]
        WcfSOLRELIOTask GetTask(string connectionID, string taskID);

        /// <summary>
        /// Stop the task.
        /// </summary>
        /// <param name="connectionID">Register connectionID</param>
        /// <param name="taskID">Task Id for Task</param>
        /// <returns></returns>
        [OperationContract]
        bool StopTask(string connectionID, string taskID);

        /// <summary>
        /// Close the task.
        /// </summary>
        /// <param name="connectionID">Register connectionID</param>
        /// <param name="taskID">Task Id for Task</param>
        /// <returns></returns>
        [OperationContract]
        bool CloseTask(string connectionID, string taskID);

        #endregion

        #region
        /// <summary>
        /// This method pauses the polling thread.
        /// </summary>
        /// <param name="connectionID">Connection id</param>
        [OperationContract]
        void PausePolling(string connectionID);

        /// <summary>
        /// This method updates the AutoStopStatus for the Common Polling.
        /// </summary>
        /// <param name="connectionID"> connection id </param>
        /// <param name="isAutoStopAfterOneCompleteRead"> Flag </param>
        [OperationContract]
        void UpdateAutoStopStatus(string connectionID, bool isAutoStopAfterOneCompleteRead);

        /// <summary>
        /// This method updates the OneTime read Status
        /// </summary>
        /// <param name="connectionID">Connection id</param>
        /// <param name="isOneTimeReadCompleted">Flag</param>
        [OperationContract]
        void UpdateOneTimeReadStatus(string connectionID, bool isOneTimeReadCompleted);

        /// <summary>
        /// This method starts the Polling.
        /// </summary>
        /// <param name="connectionID"> Connection id. </param>
        /// <param name="widgetName"> Widget Name. </param>
        /// <returns> Returns flag of Polling in progress. </returns>
        [OperationContract]
        bool StartPolling(string connectionID, string widgetName);

        /// <summary>
        /// This method stopsPolling
        /// </summary>
        /// <param name="connectionID">Connection id</param>
        [OperationContract]
        void StopPolling(string connectionID);
        #endregion

        /// <summary>
        /// Method to update HART and Foundation field bus widget name.
        /// </summary>
        [OperationContract]
        void UpdateWidgetName(string userName, WidgetType widgetType, string widgetName);

        /// <summary />
        [OperationContract]
        bool? IsDeviceAvilable(string userName, bool? isDTM);

        /// <summary />
        [OperationContract]
        bool CheckCallbackRequired();

        /// <summary />
        [OperationContract]
        Preference GetPreference();

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo SavePreference(Preference prefernce);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo SaveModbusCommunicationSetting(ModbusSetting modbusSetting, string oldValue);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo SaveXTERS232CommunicationSetting(XTERS232Setting iconmodbusSetting, string oldValue);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo SaveRTSACPCommunicationSetting(RTSACPSetting rtsACPSetting, string oldValue);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo SaveHARTModemCommunicationSetting(HartModemSetting hartModemSetting);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo SaveHARTMuxCommunicationSetting(HartMuxSetting hartMuxSetting);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo SaveVelledexFieldbusCommunicationSetting(VelledexFieldbusInterfaceSetting velledexFieldbusSetting);

        /// <summary />
        [OperationContract]
        WcfDiagnosticInfo SaveNICardCommunicationSetting(FieldBusNICardSetting niCardSetting);

        /// <summary />
        [OperationContract]
        void RegisterCallback(string userName = "", bool IsDTM = false);

        /// <summary />
        [OperationContract]
        void UnRegisterCallback(string userName = "");
    }

    /// <summary />
    [ServiceContract]
    public interface IDPIWcfServiceCallBack
    {
        /// <summary />
        [OperationContract(IsOneWay = true)]
        void ItemValueResultNotification(WcfItemValueResult[] wcfItemValueResult);

        /// <summary />
        [OperationContract(IsOneWay = true)]
        void ValueChangeNotification(string name, object value);

        /// <summary />
        [OperationContract]
        bool? ClientActiveNotification(string notifyInfo);

        /// <summary />
        [OperationContract(IsOneWay = true)]
        void TrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer wcfIOBuffer);

        /// <summary />
        [OperationContract(IsOneWay = true)]
        void DeviceStatusUpdatedEvent(string device);

        /// <summary />
        [OperationContract(IsOneWay = true)]
        void ClientNotification(string userMessage);

        /// <summary>
        /// This method used to avoid tunnling issue to process HART 
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [OperationContract]
        WcfAsynQueryResult ExecuteDTMCommand(WcfChannelQuery query);
    }

    /// <summary />
    [DataContract]
    public enum WcfSource
    {
        /// <summary />
        Device,
        /// <summary />
        Cache
    }

    /// <summary>
    /// Status of a Task.
    /// </summary>
    [DataContract]
    public enum WcfSOLRELIOTaskStatus
    {
        /// <summary />
        [EnumMember]
        NotExist,

        /// <summary />
        [EnumMember]
        Pending,

        /// <summary />
        [EnumMember]
        InProgress,

        /// <summary />
        [EnumMember]
        Stoped,

        /// <summary />
        [EnumMember]
        Completed,

        /// <summary />
        [EnumMember]
        Paused,

        /// <summary />
        [EnumMember]
        Aborted,

        // The members below mirror SOLRELIOTaskStatus with the same values, so WcfStatus can
        // cast between the two.
        [EnumMember]
        Error = 0x07,

        /// <summary>
        /// Aborted has the implicit value 6, so Error at 0x07 continues the numbering without a
        /// gap, and each explicit value below is one more than the one before it.
        /// </summary>
        [EnumMember]
        Running = 0x08,

        [EnumMember]
        CommFailed = 0x09,

        [EnumMember]
        Active = 0x0A,

        /// <summary>
        /// Stopped (0x0B, 11) and Stoped (3) are separate members. They serialize under different
        /// names and cast to different numbers, so a status must be compared against the member it
        /// was actually set to.
        /// </summary>
        [EnumMember]
        Stopped = 0x0B,

        /// <summary>
        /// StopRequest (0x0C, 12) and StopRequested (0x14, 20) are also separate members with
        /// different values.
        /// </summary>
        [EnumMember]
        StopRequest = 0x0C,

        [EnumMember]
        Stopping = 0x0D,

        [EnumMember]
        Failed = 0x0E,

        [EnumMember]
        Cancelled = 0x0F,

        [EnumMember]
        Exiting = 0x10,

        [EnumMember]
        NoData = 0x11,

        /// <summary>
        /// Done (0x12, 18) is distinct from Completed (4). A caller testing for the end of a task
        /// has to decide whether to accept one or both.
        /// </summary>
        [EnumMember]
        Done = 0x12,

        [EnumMember]
        Cancelling = 0x13,

        [EnumMember]
        StopRequested = 0x14,

        [EnumMember]
        NotConnected = 0x15,

        [EnumMember]
        Results = 0x16,

        [EnumMember]
        Exception = 0x17,

        [EnumMember]
        Inactive = 0x18,

        /// <summary>
        /// DataContractSerializer writes enum members by name. Renaming a member therefore breaks
        /// callers even if its value stays the same, and a value with no member here cannot be
        /// serialized. A new status should take 0x1A and be added to SOLRELIOTaskStatus with the
        /// same value so the cast still lines up.
        /// </summary>
        [EnumMember]
        NotStarted = 0x19
    }
}

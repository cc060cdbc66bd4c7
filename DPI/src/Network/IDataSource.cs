using System;
using System.Collections.Generic;
using SOLRELIO.Search;
using SOLRELIO.Common;
using SOLRELIO.UI;
using SOLRELIO.Client;
using SOLRELIO.Data;
using SOLRELIO.Configuration;

namespace SOLRELIO.Network
{
    /// <summary>
    /// Delegate to invoke when a tag is modified
    /// </summary>
    /// <param name="connectionProperties">Connection Information</param>
    /// <param name="name">Tag name</param>
    /// <param name="value">Tag value</param>
    public delegate void OnTagChangeDelegate(NamedProperties connectionProperties, string name, object value);

    /// <summary>
    /// Delegate to invoke when a tag value 
    /// </summary>
    /// <param name="name">Tag name</param>
    /// <param name="value">Tag value</param>
    public delegate void OnValueUpdateDelegate(string name, object value);

    /// <summary>
    /// Delegate to invoke when a vairable value
    /// </summary>
    /// <param name="value">variable value</param>
    public delegate void OnDeviceUpdateDelegate(string value);

    /// <summary>
    /// Delegate to invoke when a read operation is performed
    /// </summary>
    /// <param name="connectionProperties">Connection Information</param>
    /// <param name="bufferData">I/O Buffer</param>
    public delegate void OnTrafficUpdateDelegate(NamedProperties connectionProperties, DataAccess.IOBuffer bufferData);

    /// <summary>
    /// Invoked when client's active to respond back
    /// Client's response can be YES or NO
    /// </summary>
    /// <param name="userName">User's Name</param>
    public delegate bool OnClientActiveDelegate(string userName = "" , string notifyInfo = "" );

    /// <summary>
    /// Invoked when client needs to received a message back from DataSource
    /// This is one way communication from the DataSource to the client
    /// Client has no say in this communication
    /// </summary>
    /// <param name="userMessage">Message for the client</param>
    public delegate void OnClientNotificationDelegate(string userMessage);

    /// <summary>
    /// Delegate invoked when ResultItemValue is changed during live read/write.
    /// </summary>
    /// <param name="itemValueResult">ItemValue Results</param>
    public delegate void OnItemValueUpdateDelegate(ItemValueResult[] itemValueResult);

    // DataSource represents entity in a DPI I/O System that has unique address 
    // and can be communicated with using a known communication protocol
    // Examples are: 
    //    I/O modules, PLC Processors,
    //    Actuators/Transmitters/Sensors with RTU connection
    //    Engines, Motors or other process control devices with RTU connection 

    /// <summary>
    /// Entity that has unique address and can be communicated with using a known communication protocol
    /// </summary>
    public interface IDataSource : IDisposable
    {
        /// <summary>
        /// Path for the configuration file
        /// </summary>
        string ConfigurationPath { get; set; }

        /// <summary>
        /// Identifies this data source within a session. Kept as a string separate from Identity,
        /// so a duplicated device can be told apart even when the identity matches.
        /// </summary>
        string DeviceID { get; set; }

        /// <summary>
        /// Device Identity
        /// </summary>
        DeviceIdentity Identity { get; set; }

        /// <summary>
        /// Device Definition
        /// </summary>
        IConfiguration DeviceConfiguration { get; }

        /// <summary>
        /// Connection Properties for a device using which it communicates
        /// </summary>
        NamedProperties ConnectionProperties { get; set; }

        /// <summary>
        /// I/O Channel
        /// </summary>
        IChannel Channel { get; }

        /// <summary>
        /// Tasks this data source owns. ExecuteTask, GetTaskStatus, GetTask, StopTask and CloseTask
        /// address them by string ID rather than by list position.
        /// </summary>
        List<DPITask> Tasks { get; set; }

        /// <summary>
        /// Settable flag read alongside Start and Stop. Setting it alone does not call Stop, so
        /// callers that need the channel halted must call the method as well.
        /// </summary>
        bool IsStopped { get; set; }

        /// <summary>
        /// Occurs when values of the device changes
        /// </summary>
        event OnTagChangeDelegate TagChangedEvent;

        /// <summary>
        /// Occurs when values of the device changes
        /// </summary>
        event OnValueUpdateDelegate ValueUpdatedEvent;

        /// <summary>
        /// Occurs when client's active to respond back.
        /// Client's response can be YES or NO
        /// </summary>
        event OnClientActiveDelegate ClientActiveEvent;


        /// <summary>
        /// Occus when client need to received a message back from DataSource
        /// This is one way communication from the DataSource to the client and 
        /// client has no say in this communication
        /// </summary>
        event OnClientNotificationDelegate ClientNotificationEvent;

        /// <summary>
        /// Occurs when ResultItemValue is changed during live read.
        /// ResultItemValue is received Asynchronously
        /// </summary>
        event OnItemValueUpdateDelegate ItemValueResultUpdatedEvent;

        /// <summary>
        /// Communication status is a plain int with no enum, so its values must agree between every
        /// implementation and IDevice.GetCommunicationStatus.
        /// </summary>
        int GetCommunicationStatus();
        /// <summary>
        /// Paired with GetCommunicationStatus. Whatever int is stored here is what the getter
        /// reports afterwards.
        /// </summary>
        void SetCommunicationStatus(int status);

        /// <summary>
        /// Diconnects from the device. Also will cleanup any open communication resources
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Sets the Connection Properties for the device
        /// </summary>
        /// <param name="properties">Connection Properties</param>
        void SetConnectionParameters(NamedProperties properties);

        /// <summary>
        /// Initializes communication on the already opened channel. Channel is opened during Connecting.
        /// Device may not initialize.
        /// This is where finding the response for the RDM is done.
        /// </summary>
        /// <returns>Returns an error object if error is encountered</returns>
        DiagnosticInfo Initialize();

        /// <summary>
        /// Performs a synchrnous read operation on the device.
        /// This operation does not block on device or client.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemsToRead">Items to be read</param>
        /// <param name="values">Read results</param>
        /// <param name="diagnosticInfoCollection">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Read(
            OperationContext context,
            ObjectItemCollection itemsToRead,
            out ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfoCollection
            );

        /// <summary>
        /// Same read as the ObjectItemCollection overload, but takes a plain ItemCollection and
        /// fills the collection-typed results.
        /// </summary>
        StatusCode Read(
             OperationContext context,
             ItemCollection itemsToRead,
             out ItemValueResultCollection values,
             out DiagnosticInfoCollection diagnosticInfoCollection
             );

        /// <summary>
        /// Performs an asynchronous read operation on the device.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemsToRead">Items to be read</param>
        /// <param name="deviceReadcallback">Device callback object</param>
        /// <returns>Result of the asynchronous operation</returns>
        IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback);

        /// <summary>
        /// Performs a synchrnous read operation on the device.
        /// This operation does not block on device or client.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemsToRead">Items to be read</param>
        /// <param name="values">Read results</param>
        /// <param name="diagnosticInfos">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Read(
            OperationContext context,
            ItemCollection itemsToRead,
            out ItemValueResult[] values,
            out DiagnosticInfo[] diagnosticInfos
            );

        /// <summary>
        /// Performs a synchrnous read operation on the device.
        /// This operation does not block on device or client.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemToRead">Item to be read</param>
        /// <param name="resultValue">Read results</param>
        /// <param name="diagnosticInfo">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Read(
            OperationContext context,
            Item itemToRead,
            out ItemValueResult resultValue, 
            out DiagnosticInfo diagnosticInfo
            );

        /// <summary>
        /// Performs an asynchronous read operation on the device.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemToRead">Item to be read</param>
        /// <param name="deviceReadcallback">Device callback object</param>
        /// <returns>Result of the asynchronous operation</returns>
        IAsyncResult ReadAsync(OperationContext context, Item itemToRead, DeviceReadCallback deviceReadcallback);

        /// <summary>
        /// Performs a synchrnous read operation on the device.
        /// This operation does not block on device or client.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemToRead">Item to be read</param>
        /// <param name="resultValue">Read results</param>
        /// <param name="diagnosticInfo">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Read(
            OperationContext context,
            Item itemToRead,
            out ItemValueResult resultValue,
            out DiagnosticInfo diagnosticInfo,
            int addressToRead
            );

        /// <summary>
        /// Variant of the collection read that targets an explicit address instead of the one held
        /// in ConnectionProperties.
        /// </summary>
        StatusCode Read(
          OperationContext context,
          ItemCollection itemsToRead,
          out ItemValueResultCollection values,
          out DiagnosticInfoCollection diagnosticInfoCollection,
          int addressToRead);

        /// <summary>
        /// Array-result variant of the addressed collection read. Results and diagnostics come back
        /// as arrays, not collections.
        /// </summary>
        StatusCode Read(
            OperationContext context,
            ItemCollection itemsToRead,
            out ItemValueResult[] values,
            out DiagnosticInfo[] diagnosticInfos,
            int addressToRead
            );

        /// <summary>
        /// Takes an ObjectItemCollection under the name itemsToRead but writes. Results come back
        /// through out collections, unlike the ref-array Write overloads.
        /// </summary>
        StatusCode Write(
            OperationContext context,
            ObjectItemCollection itemsToRead,
            out ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfoCollection
            );

        /// <summary>
        /// Performs a synchronous write operation on the device.
        /// This operation does not block on device or client.
        /// </summary>
        /// <param name="itemsToWrite">Items to write</param>
        /// <param name="results">Write results</param>
        /// <param name="diagnosticInfos">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Write(
            OperationContext context,
            ItemValueCollection itemsToWrite,
            ref ItemResult[] results,
            ref DiagnosticInfo[] diagnosticInfos
            );

        /// <summary>
        /// Performs a synchronous write operation on the device.
        /// This operation does not block on device or client.
        /// </summary>
        /// <param name="itemsToWrite">Items to write</param>
        /// <param name="results">Write results</param>
        /// <param name="diagnosticInfos">Diagnostic info</param>
        /// <param name="addressToWrite"></param>
        /// <returns>Status Code</returns>
        StatusCode Write(
            OperationContext context,
            ItemValueCollection itemsToWrite,
            ref ItemResult[] results,
            ref DiagnosticInfo[] diagnosticInfos,
            int addressToWrite
            );

        /// <summary>
        /// Firmware-download request carrying a message id and program type. Results come back
        /// through a ref FWDResponseResult and a ref diagnostics array.
        /// </summary>
        StatusCode WriteFC100(
            OperationContext context,
            int RequestMsgId,
            int ProgramType,
            ref FWDResponseResult results,
            ref DiagnosticInfo[] diagnosticInfos
        );

        /// <summary>
        /// Sends one firmware load block together with the next address. dummyOperation and
        /// IsApplicationupgrade steer how the block is handled. The response is returned through
        /// ref results.
        /// </summary>
        StatusCode WriteFC100Upgrade(
            OperationContext context,
            int RequestMsgId,
            byte[] loadBlock,
            int nextAddress,
            bool dummyOperation,
            bool IsApplicationupgrade,
            ref FWDResponseResult results,
            ref DiagnosticInfo[] diagnosticInfos
        );

        /// <summary>
        /// Performs a synchrnous write operation on the device.
        /// This operation does not block on device or client.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemToWrite">Item to write</param>
        /// <param name="result">Write result</param>
        /// <param name="diagnosticInfo">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Write(
            OperationContext context,
            ItemValue itemToWrite, 
            out ItemResult result, 
            out DiagnosticInfo diagnosticInfo
            );

        /// <summary>
        /// Performs a synchrnous write operation on the device.
        /// This operation does not block on device or client.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemToWrite">Item to write</param>
        /// <param name="result">Write result</param>
        /// <param name="diagnosticInfo">Diagnostic info</param>
        /// <param name="addressToWrite"></param>
        /// <returns>Status Code</returns>
        StatusCode Write(
              OperationContext context,
              ItemValue itemToWrite, 
              out ItemResult result, 
              out DiagnosticInfo diagnosticInfo, 
              int addressToWrite
              );

        /// <summary>
        /// Write overload that returns the raw response bytes instead of an ItemResult.
        /// GetRegisterValue can turn those bytes into a typed value.
        /// </summary>
        StatusCode Write(
            OperationContext context,
            ItemValue itemToWrite,
            out byte[] result,
            out DiagnosticInfo diagnosticInfo
            );

        /// <summary>
        /// Single-diagnostic form of WriteFC100. The diagnostic is an out parameter, so the
        /// implementation must always assign it.
        /// </summary>
        StatusCode WriteFC100(
           OperationContext context,
           int RequestMsgId,
           int ProgramType,
           ref FWDResponseResult result,
           out DiagnosticInfo diagnosticInfo
       );

        /// <summary>
        /// Single-diagnostic form of WriteFC100Upgrade. Its parameter order matches the array form,
        /// so the two can be swapped without reordering arguments.
        /// </summary>
        StatusCode WriteFC100Upgrade(
            OperationContext context,
            int RequestMsgId,
            byte[] loadBlock,
            int nextAddress,
            bool dummyOperation,
            bool IsApplicationupgrade,
            ref FWDResponseResult result,
            out DiagnosticInfo diagnosticInfo
        );

        /// <summary>
        /// Writes numOfReg registers starting at startReg on slaveAddress. numOfReg is a byte, so
        /// one call covers at most 255 registers. regData is expected to hold that many values.
        /// </summary>
        StatusCode WriteFWDownloadItems(
            OperationContext context,
            byte slaveAddress,
            short startReg,
            byte numOfReg,
            int[] regData,
            out DiagnosticInfoCollection diagnosticInfo
                                        );

        /// <summary>
        /// Has the same signature as the ref-array WriteFC100 and returns an FWDResponseResult as
        /// well.
        /// </summary>
        StatusCode Write128Byte(
           OperationContext context,
           int RequestMsgId,
           int ProgramType,
           ref FWDResponseResult results,
           ref DiagnosticInfo[] diagnosticInfos
       );

        /// <summary>
        /// Converts raw register bytes into a value. dataType is a string name, so it must match
        /// names the implementation recognises.
        /// </summary>
        object GetRegisterValue(byte[] dataValueArray, string dataType);

        /// <summary>
        /// Performs an asynhrnous write operation on the device.
        /// This operation blocks on both device and client.
        /// </summary>
        /// <param name="itemsToWrite">Items to be written</param>
        /// <param name="deviceReadcallback">ADevice callback object</param>
        /// <returns>Status Code</returns>
        IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceReadcallback);

        /// <summary>
        /// Performs an asynhrnous write operation on the device
        /// This operation blocks on both device and client.
        /// </summary>
        /// <param name="itemToWrite">Item to be written</param>
        /// <param name="deviceReadcallback">ADevice callback object</param>
        /// <returns>Status Code</returns>
        IAsyncResult WriteAsync(OperationContext context, ItemValue itemToWrite, DeviceWriteCallback deviceReadcallback);

        /// <summary>
        /// Cancels the single pending request identified by the IAsyncResult from ReadAsync or
        /// WriteAsync.
        /// </summary>
        void CancelRequest(IAsyncResult result);
        /// <summary>
        /// Cancels every pending request tagged with the given session, for example when a session
        /// closes.
        /// </summary>
        void CancelRequests(Guid sessionID);

        /// <summary>
        /// Starts a named task, and DiagnosticInfo reports the outcome. The overloads add an export
        /// file or a device-info extraction flag.
        /// </summary>
        DiagnosticInfo ExecuteTask(string taskName);
        /// <summary>
        /// The second argument picks the overload by type at compile time. A null literal can only
        /// convert to string, so ExecuteTask(name, null) always calls this export-file form and
        /// never the bool form.
        /// </summary>
        DiagnosticInfo ExecuteTask(string taskName, string exportFile);
        /// <summary>
        /// Any bool argument lands here, false included. So ExecuteTask(name, false) is a different
        /// call from ExecuteTask(name), not a default-valued version of it.
        /// </summary>
        DiagnosticInfo ExecuteTask(string taskName, bool IsExtractDeviceInfo);
        /// <summary>
        /// Status and task objects are looked up by task ID, not by the name passed to ExecuteTask.
        /// </summary>
        SOLRELIOTaskStatus GetTaskStatus(string taskID);

        /// <summary>
        /// Gets or sets the device address (the slave address of the device identity).
        /// </summary>
        int Address { get; set; }
        /// <summary>
        /// Takes the same task ID as GetTaskStatus, GetData, StopTask and CloseTask. Keep one ID
        /// per task so all of these calls address the same DPITask.
        /// </summary>
        DPITask GetTask(string taskID);

        /// <summary>
        /// Returns a task's collected data. The ranged overload takes a start index and length, and
        /// GetDataLength gives the upper bound for them.
        /// </summary>
        object GetData(string taskID);
        /// <summary>
        /// Returns object, so callers must cast to whatever type the task's data holds. Keep
        /// startingIndex plus Length within GetDataLength. With a length of 100, startingIndex 90
        /// and Length 10 reach the end exactly, while Length 11 runs one past the bound.
        /// </summary>
        object GetData(string taskID, int startingIndex, int Length);
        /// <summary>
        /// Index and Length in the ranged GetData must count in the same units as this value, since
        /// it serves as their upper bound.
        /// </summary>
        int GetDataLength(string taskID);

        /// <summary>
        /// StopTask halts a task, and CloseTask is a separate step. Both report success as a bool.
        /// </summary>
        bool StopTask(string taskID);
        /// <summary>
        /// The bool is the only outcome StopTask and CloseTask give, with no reason attached.
        /// ExecuteTask, by contrast, returns a DiagnosticInfo.
        /// </summary>
        bool CloseTask(string taskID);

        /// <summary>
        /// Start and Stop return nothing. An outcome can reach the caller only as an exception or
        /// through IsStopped and GetCommunicationStatus afterwards.
        /// </summary>
        void Start();
        /// <summary>
        /// Stop takes no task ID. Halting a single task goes through StopTask instead.
        /// </summary>
        void Stop();

        /// <summary>
        /// Sets whether polling stops by itself after one full read pass.
        /// </summary>
        void UpdateAutoStopStatus(bool isAutoStopAfterOneCompleteRead);
        /// <summary>
        /// Records whether the one-time read has already completed, which works together with the
        /// auto-stop setting.
        /// </summary>
        void UpdateOneTimeReadStatus(bool isOneTimeReadCompleted);

        /// <summary>
        /// Polling is started per widget name. The bool reports whether polling started.
        /// StopPolling and PausePolling take no name.
        /// </summary>
        bool StartPolling(string widgetName);
        /// <summary>
        /// Unlike StartPolling, this returns nothing, so the caller gets no confirmation that
        /// polling ended.
        /// </summary>
        void StopPolling();
        /// <summary>
        /// The interface has no resume member. StartPolling is the only member here that starts
        /// polling again, and it needs a widget name.
        /// </summary>
        void PausePolling();
        /// <summary>
        /// Each inner list is a group of item names. Groups are returned in the order they should
        /// be uploaded or downloaded.
        /// </summary>
        List<List<string>> GetUploadItemsInChronologicalOrder();
        /// <summary>
        /// Upload and download orders come from separate methods. Do not build one by reversing the
        /// other. Keep each inner group intact and the outer order unchanged, since that order is
        /// the sequence to follow.
        /// </summary>
        List<List<string>> GetDownloadItemsInChronologicalOrder();
        /// <summary>
        /// Tells the data source which user and widget is active, for example so polling can be
        /// scoped to it.
        /// </summary>
        void UpdateWidgetInfo(string userName, WidgetType widgetType, string widgetName);
        /// <summary>
        /// Nullable result: null is a third outcome next to available and unavailable. isDTM
        /// defaults to false.
        /// </summary>
        bool? IsDeviceAvilable(string userName, bool? isDTM = false);

        /// <summary>
        /// Sends MapPublish FG from server to device
        /// Gets called when slave info page is grayed
        /// </summary>
        void WriteRDMMapToDevice();
        /// <summary>
        /// Reports through the ref flag whether the slave map has been updated, so callers pass in
        /// a variable to be set.
        /// </summary>
        void GetRDMSlaveMapStatus(ref bool IsMapUpdated);
    }
}

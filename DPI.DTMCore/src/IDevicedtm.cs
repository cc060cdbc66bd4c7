using System.Linq;
using Jigfdt.Fdt100;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Interface for all services provided by the FDT container to a DTM
    /// Also provides extra interfaces required to handle action request
    /// from the frame application and sending communication service result to the DTM
    /// </summary>
    public interface IDeviceDtm
    {
        /// <summary>
        /// Register activex control of DTM with core for handling automatic updation
        /// of data and permission setting
        /// </summary>
        /// <param name="invokeID">Invoke Id of the transaction</param>
        /// <param name="activeXCtrl">Instance of the activex control</param>
        void RegisterActiveX(string invokeID, IDeviceDTMActiveXControl activeXCtrl);

        /// <summary>
        /// Unregister activex control from core
        /// </summary>
        /// <param name="invokeID">Invode Id of the transaction</param>
        void UnRegisterActiveX(string invokeID);

        /// <summary>
        /// Initiate for reading multiple data items used in communication service
        /// </summary>
        /// <param name="context">function ID</param>
        /// <param name="itemsToRead">data items to read</param>
        /// <param name="diagInfo">Diagnostic information</param>
        /// <returns></returns>
        int Read(string context, string itemsToRead, out string result, out string diagInfo);

        /// <summary>
        /// Initiation of writing multiple data items used in communication service
        /// </summary>
        /// <param name="context">function ID</param>
        /// <param name="itemsToWrite">Data items to write</param>
        /// <param name="diagInfo">Diagnostic information</param>
        /// <returns>invoke ID</returns>
        int Write(string context, string itemsToWrite, out string results, out string diagInfo);

        /// <summary>
        /// Displays popup message
        /// </summary>
        /// <param name="msgType">Message type</param>
        /// <param name="title">Message title</param>
        /// <param name="msgContent">Message content</param>
        /// <param name="msgButtons">Message button types</param>
        /// <param name="msgDefaultButton">Default message button shown</param>
        /// <returns></returns>
        string ShowUserDialog(string msgType, string title, string msgContent, string msgButtons, string msgDefaultButton);

        #region IDTMInfo

        /// <summary>
        /// Returns the Locale ID
        /// </summary>
        /// <param name="parameterName">LocaleID</param>
        /// <param name="extendedData"></param>
        /// <returns></returns>
        string GetDTMData(string parameterName, string extendedData = "");

        /// <summary>
        /// Sets the LocaleID on DTM
        /// </summary>
        /// <param name="parameterName">Name of the property</param>
        /// <param name="value">Locale ID</param>
        void SetDTMData(string parameterName, string value);

        #endregion IDTMInfo

        #region IChannelInfo

        /// <summary>
        /// Retrieves requested channel data
        /// </summary>
        /// <param name="parameterPath">Name of the parameter</param>
        /// <param name="protocolId">Protocol/Channel ID</param>
        /// <param name="channelName">Name of the Channel</param>
        /// <returns>Requested channel data</returns>
        string GetChannelData(string parameterPath, string protocolId, string channelName);

        /// <summary>
        /// Sets channel data to the back-end
        /// </summary>
        /// <param name="parameterPath">Name of the parameter</param>
        /// <param name="protocolId">Protocol/Channel ID</param>
        /// <param name="channelName">Name of the Channel</param>
        /// <param name="channelParamXML">XML used for channel specific data to backend</param>
        /// <returns>Status</returns>
        bool SetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML);

        #endregion IChannelInfo

        #region IFrameActionRequest

        /// <summary>
        /// Returns FDT frame container object
        /// </summary>
        /// <returns>FDT container</returns>
        IFdtContainer GetFrameContainer();

        #endregion

        #region IFdtAudit

        /// <summary>
        /// Used to define scope of LogEntry in a function
        /// </summary>
        /// <returns>Returns true id scope is started</returns>
        bool StartAuditSequence();

        /// <summary>
        /// Used to define scope of LogEntry in a function
        /// </summary>
        /// <returns>Returns true on success</returns>
        bool EndAuditSequence();

        /// <summary>
        /// Method to log events in Value/Function Events
        /// </summary>
        /// <param name="logEntry"></param>
        void AuditTrailEvent(string logEntry);

        #endregion

        /// <summary>
        /// Provides ability to cancel outstanding communication transactions
        /// </summary>
        /// <param name="sessionID">sessionID</param>
        /// <param name="ignoreWriteRequests">Flag to ignore/flush unsed write requests</param>
        void CancelRequests(string sessionID, bool ignoreWriteRequests = true);

        //To force the DTM to expire the cache data that has been read from the device.
        bool ExpireCache();
        /// <summary>
        /// Expires cached values for the parameters listed in the string only, unlike ExpireCache,
        /// which covers all data read from the device.
        /// </summary>
        bool ExpireCacheParameters(string parameters);
        /// <summary>
        /// Forwards an event name and parameter to the user interface, matching the call a
        /// registered control receives.
        /// </summary>
        void NotifyDTMEventToUI(string eventName, string eventParameter);
    }
}

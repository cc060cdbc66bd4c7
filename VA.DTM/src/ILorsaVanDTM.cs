using System;
using System.Linq;
using System.Runtime.InteropServices;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.Util;
using Jigfdt.Fdt100;

namespace PRINENOR.DTM
{
    /// <summary>
    /// COM interface of the device dtm.
    /// </summary>
    [ComVisible(true)]
    [Guid("624B6746-E399-4AF7-A982-FDB55FA4DA4C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILorsaVanDTM : IDeviceDtm
    {
        /// <summary>
        /// Register the ActiveX global for specific device
        /// </summary>
        /// <param name="invokeID"></param>
        /// <param name="activeXCtrl"></param>
        void RegisterActiveX(string invokeID, IDeviceDTMActiveXControl activeXCtrl);

        /// <summary>
        /// Unregister the activex object to free memory
        /// </summary>
        /// <param name="invokeID"></param>
        void UnRegisterActiveX(string invokeID);

        /// <summary>
        /// Read Xdd Paramter
        /// </summary>
        /// <param name="context">Task Initiate</param>
        /// <param name="itemsToRead">Items(Parameters) collection</param>
        /// <param name="result"></param>
        /// <param name="diagInfo"></param>
        /// <returns></returns>        
        Int32 Read(String context, String itemsToRead, out String result, out string diagInfo);

        /// <summary>
        /// Write Xdd Paramter
        /// </summary>
        /// <param name="context">Task Cancel or Retry == Optional for Direct Hart</param>
        /// <param name="itemsToWrite">Item(Paramter) Write</param>
        /// <param name="results"></param>
        /// <param name="diagInfo"></param>
        /// <returns></returns>        
        Int32 Write(String context, String itemsToWrite, out String results, out String diagInfo);

        /// <summary>
        /// Show popup messages
        /// </summary>
        /// <param name="msgType">Info.Error,Warning,Question,Exclamation</param>
        /// <param name="title">Text that needs to be displayed in the title</param>
        /// <param name="msgContent">Text that needs to be displayed in the message content</param>
        /// <param name="msgButtons">Int Value Display No of buttons 0 - 6</param>
        /// <param name="msgDefaultButton">Default button shoudl be focused. 1,2,3</param>
        /// <returns>Whether Button was clicked</returns>
        String ShowUserDialog(String msgType, String title, String msgContent, String msgButtons, String msgDefaultButton);
        /// <summary>
        /// Gets the Data from the DTM
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="extendedData"></param>
        /// <returns></returns>
        String GetDTMData(String parameterName, String extendedData = "");
        /// <summary>
        /// Sets the DTM data
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        void SetDTMData(string parameterName, string value);

        #region VALIDATION & FIELDVUE CONFIGURE INTF METHODS
        /// <summary>
        /// Gets the Data from the channel
        /// </summary>
        /// <param name="parameterPath"></param>
        /// <param name="protocolId"></param>
        /// <param name="channelName"></param>
        /// <returns></returns>
        String GetChannelData(String parameterPath, String protocolId, String channelName);

        /// <summary>
        /// Sets the data to the channel
        /// </summary>
        /// <param name="parameterPath"></param>
        /// <param name="protocolId"></param>
        /// <param name="channelName"></param>
        /// <param name="channelParamXML"></param>
        /// <returns></returns>
        bool SetChannelData(String parameterPath, String protocolId, String channelName, String channelParamXML);

        /// <summary>
        /// Gets the frame application container.
        /// </summary>
        /// <returns></returns>
        Jigfdt.Fdt100.IFdtContainer GetFrameContainer();

        /// <summary>
        /// VAlidation Audit Trail
        /// To Start Sequence
        /// </summary>
        /// <returns>true if sequence started</returns>
        Boolean StartAuditSequence();

        /// <summary>
        /// VAlidation Audit Trail
        /// To end the sequence
        /// </summary>
        /// <returns></returns>
        Boolean EndAuditSequence();

        /// <summary>
        /// Validation Audit Trail.
        /// To Put Entry on in the Validation audit trail.
        /// </summary>
        /// <param name="logEntry"></param>
        void AuditTrailEvent(String logEntry);
        #endregion

        /// <summary>
        /// Cancel any pending requests for the specified session.
        /// </summary>
        /// <param name="sessionID">Session ID of the client requesting the cancellation</param>
        /// <param name="ignoreWriteRequests">
        /// True to ignore write requests, false to include write requests for cancelation
        /// </param>
        void CancelRequests(String sessionID, Boolean ignoreWriteRequests = true);

        /// <summary>
        /// Expire all the cache items.
        /// </summary>
        /// <returns></returns>
        Boolean ExpireCache();

        /// <summary>
        /// Expire parameters provided in the parameter.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        bool ExpireCacheParameters(string parameters);
    }
}

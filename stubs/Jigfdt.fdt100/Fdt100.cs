// Stand-in for the FDT 1.2 / 1.2.1 interop types of Jigfdt.fdt100.dll (namespace Jigfdt.Fdt100).
// Only the interfaces and members the DTM parts call or implement, with the signatures they use.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Jigfdt.Fdt100
{
    #region Implemented by a DTM (frame -> DTM)
    /// <summary>FDT IDtm: life cycle of a DTM.</summary>
    [Guid("036D1481-387B-11D4-86E1-00E0987270B9")]
    public interface IDtm
    {
        bool Environment(string systemTag, IFdtContainer container);
        bool InitNew(string deviceType);
        bool Config(string userInfo);
        bool SetCommunication(IFdtCommunication communication);
        bool PrepareToRelease();
        bool PrepareToReleaseCommunication();
        bool ReleaseCommunication();
        bool PrepareToDelete();
        bool SetLanguage(int languageId);
        string GetFunctions(string operationPhaseXML);
        bool InvokeFunctionRequest(string invokeId, string functionXML);
        bool PrivateDialogEnabled(bool enabled);
    }

    /// <summary>FDT 1.2.1 IDtm2.</summary>
    public interface IDtm2
    {
        bool Environment2(string systemTag, IFdtContainer container, string frameInfo);
        bool SetSystemGuiLabel(string systemGuiLabel);
    }

    public interface IDtmInformation
    {
        string GetInformation();
    }

    public interface IDtmInformation2
    {
        string GetDeviceIdentificationInformation(string request, string protocolId);
    }

    public interface IDtmParameter
    {
        string GetParameters(string parameterPath);
        bool SetParameters(string parameterPath, string FdtXmlDocument);
    }

    public interface IDtmOnlineParameter
    {
        bool CancelAction(string invokeId);
        bool DownloadRequest(string invokeId, string parameterPath);
        bool UploadRequest(string invokeId, string parameterPath);
    }

    public interface IDtmDiagnosis
    {
        bool Compare();
        bool InitCompare(string systemTag);
        bool ReleaseCompare();
        bool Verify();
    }

    public interface IDtmOnlineDiagnosis
    {
        string Compare();
        string GetDeviceStatus();
    }

    public interface IDtmDocumentation
    {
        string GetDocumentation(string functionCall);
    }

    public interface IDtmApplication
    {
        bool StartApplication(string invokeId, string functionCall, string windowTitle);
        bool ExitApplication(string invokeId);
    }

    public interface IDtmActiveXInformation
    {
        string GetActiveXGuid(string functionCall);
        string GetActiveXProgId(string functionCall);
    }

    [Guid("036D1489-387B-11D4-86E1-00E0987270B9")]
    public interface IDtmChannel
    {
        IFdtChannelCollection GetChannels();
    }

    public interface IDtmImportExport
    {
        bool Export(UCOMIStream stream);
        bool Import(UCOMIStream stream);
    }

    public interface IDtmSingleDeviceDataAccess
    {
        bool CancelRequest(string invokeId);
        void ItemListRequest(string invokeId);
        void ReadRequest(string invokeId, string itemSelectionList);
        void WriteRequest(string invokeId, string itemList);
    }

    public interface IDtmSingleInstanceDataAccess
    {
        string GetItemList();
        string Read(string itemSelectionList);
        string Write(string itemList);
    }

    /// <summary>Events a frame sends to a DTM.</summary>
    public interface IFdtEvents
    {
        void OnChildParameterChanged(string systemTag);
        void OnParameterChanged(string systemTag, string parameter);
        void OnLockDataSet(string systemTag, string userName);
        bool OnUnlockDataSet(string systemTag, string userName);
    }

    /// <summary>Answers of a communication DTM to a device DTM.</summary>
    [Guid("036D1485-387B-11D4-86E1-00E0987270B9")]
    public interface IFdtCommunicationEvents
    {
        void OnAbort(string communicationReference);
        void OnConnectResponse(string invokeId, string response);
        void OnDisconnectResponse(string invokeId, string response);
        void OnTransactionResponse(string invokeId, string response);
    }

    public interface IFdtCommunicationEvents2
    {
        void OnConnectResponse2(string invokeId, string parentInformation, string response);
    }

    [Guid("036D1488-387B-11D4-86E1-00E0987270B9")]
    public interface IFdtChannel
    {
        string GetChannelPath();
        string GetChannelParameters(string parameterPath, string protocolId);
        bool SetChannelParameters(string parameterPath, string protocolId, string XmlDocument);
    }

    [Guid("E4F31A10-45BF-11D4-BBB3-0060080993FF")]
    public interface IFdtChannelCollection
    {
        IFdtChannel get_Item(ref object pvarIndex);
        int Count { get; }
        IEnumerator GetEnumerator();
    }

    /// <summary>Marker of a DTM's ActiveX user interface.</summary>
    public interface IDtmActiveXControl
    {
    }
    #endregion

    #region Implemented by the frame (DTM -> frame)
    [Guid("036D1487-387B-11D4-86E1-00E0987270B9")]
    public interface IFdtContainer
    {
        bool SaveRequest(string systemTag);
        bool LockDataSet(string systemTag);
        bool UnlockDataSet(string systemTag);
        string GetXmlSchemaPath();
    }

    [Guid("039ECFC4-9CA8-44E6-944D-B37F288A34D8")]
    public interface IFdtCommunication
    {
        bool ConnectRequest(IFdtCommunicationEvents callback, string invokeId, string protocolId, string fdtXml);
        bool DisconnectRequest(string communicationReference, string fdtXml);
        bool TransactionRequest(string communicationReference, string fdtXml);
    }

    public interface IDtmEvents
    {
        bool OnProgress(string systemTag, string title, short percentage, bool show);
        bool OnPreparedToRelease(string systemTag);
        bool OnApplicationClosed(string invokeId);
        bool OnOnlineStateChanged(string systemTag, bool online);
        bool OnFunctionChanged(string systemTag);
        bool OnParameterChanged(string systemTag, string parameter);
        bool OnPreparedToReleaseCommunication(string systemTag);
        bool OnErrorMessage(string systemTag, string errorMessage);
        bool OnDownloadFinished(string invokeId, bool success);
        bool OnUploadFinished(string invokeId, bool success);
    }

    public interface IFdtDialog
    {
        string UserDialog(string systemTag, string userMessage);
    }

    public interface IFdtTopology
    {
        string GetParentNodes(string systemTag);
        IDtm GetDtmForSystemTag(string systemTag);
        bool ReleaseDtmForSystemTag(string systemTag);
    }

    public interface IFdtActiveX
    {
        bool CloseActiveXControlRequest(string invokeId);
    }

    public interface IDtmAuditTrailEvents
    {
        bool OnStartTransaction(string systemTag);
        bool OnEndTransaction(string systemTag);
        bool OnAuditTrailEvent(string systemTag, string logEntry);
    }

    public interface IDtmSingleDeviceDataAccessEvents
    {
        void OnItemListResponse(string invokeId, string response);
        void OnReadResponse(string invokeId, string response);
        void OnWriteResponse(string invokeId, string response);
    }
    #endregion
}

/*
 * Implements the second-generation DTM interfaces explicitly on top of GenericDeviceDTM, handing
 * every call to the inherited _DtmBase object and returning its result unchanged. Only
 * Environment2 does more than forward: it chains two _DtmBase calls in a fixed order. The class
 * keeps no state of its own, so any state shared between these calls lives in _DtmBase.
 */
using SOLRELIO.Application;
using Jigfdt.Fdt100;
using SOLRELIO.DTM.COM;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// generic DTM2 base class. A class inherited from this class can be used for generic field device DTM's.
    /// </summary>
    public abstract class GenericDeviceDTM2 : GenericDeviceDTM, IGenericDeviceDTM2
    {
        #region Constructor
        /// <summary>
        /// The generic DTM2 constructor  
        /// </summary>
        ///
        public GenericDeviceDTM2() : base()
        {
        }
        #endregion

        #region IDtm2
        /// <summary>
        /// Frame info is handled only after IDtm_Environment returns true; if it returns false,
        /// that false is returned and IDtm_HandleFrameInfo is never called. A true result means
        /// both steps succeeded. A false result does not show which step failed.
        /// </summary>
        bool IDtm2.Environment2(string systemTag, IFdtContainer container, string frameInfo)
        {
            var ret = _DtmBase.IDtm_Environment(systemTag, container);
            if (ret)
            {
                ret = _DtmBase.IDtm_HandleFrameInfo(frameInfo);
            }
            return ret;
        }
        bool IDtm2.SetSystemGuiLabel(string systemGuiLabel)
        {
            return _DtmBase.IDtm_SetSystemGuiLabel(systemGuiLabel);
        }
        #endregion IDtm2

        #region IDtmInformation2        
        /// <summary>
        /// Both strings are passed through as given, so any parsing or validation of request and
        /// protocolId happens in _DtmBase.
        /// </summary>
        string IDtmInformation2.GetDeviceIdentificationInformation(string request, string protocolId)
        {
            return _DtmBase.IDtmInformation2_GetDeviceIdentificationInformation(request, protocolId);
        }
        #endregion

        #region IFdtCommunicationEvents2        
        /// <summary>
        /// The response and parent information are passed on together with invokeId, and nothing is
        /// returned to the caller.
        /// </summary>
        void IFdtCommunicationEvents2.OnConnectResponse2(string invokeId, string parentinformation, string response)

        {
            _DtmBase.IFdtCommunicationEvents2_OnConnectResponse2(invokeId, parentinformation, response);
        }
        #endregion IFdtCommunicationEvents2

        #region IDtmSingleDeviceDataAccess      

        /// <summary>
        /// The returned flag is whatever _DtmBase reports for this invokeId.
        /// </summary>
        bool IDtmSingleDeviceDataAccess.CancelRequest(string invokeId)
        {
            return _DtmBase.IDtmSingleDeviceDataAccess_CancelRequest(invokeId);
        }

        /// <summary>
        /// These request methods return nothing here. Each one passes its invokeId unchanged to
        /// _DtmBase.
        /// </summary>
        void IDtmSingleDeviceDataAccess.ItemListRequest(string invokeId)
        {
            _DtmBase.IDtmSingleDeviceDataAccess_ItemListRequest(invokeId);
        }

        void IDtmSingleDeviceDataAccess.ReadRequest(string invokeId, string itemSelectionList)
        {
            _DtmBase.IDtmSingleDeviceDataAccess_ReadRequest(invokeId, itemSelectionList);
        }

        void IDtmSingleDeviceDataAccess.WriteRequest(string invokeId, string itemList)
        {
            _DtmBase.IDtmSingleDeviceDataAccess_WriteRequest(invokeId, itemList);
        }

        #endregion IDtmSingleDeviceDataAccess

        #region IDtmSingleInstanceDataAccess      

        /// <summary>
        /// Unlike the single-device methods, these return their result string directly to the
        /// caller.
        /// </summary>
        string IDtmSingleInstanceDataAccess.GetItemList()
        {
            return _DtmBase.IDtmSingleInstanceDataAccess_GetItemList();
        }


        string IDtmSingleInstanceDataAccess.Read(string itemSelectionList)
        {
            return _DtmBase.IDtmSingleInstanceDataAccess_Read(itemSelectionList);
        }

        string IDtmSingleInstanceDataAccess.Write(string itemList)
        {
            return _DtmBase.IDtmSingleInstanceDataAccess_Write(itemList);
        }

        #endregion IDtmSingleInstanceDataAccess
    }
}

/*
 * Implements preference reads and saves by forwarding each one through the proxy of the
 * WcfNetworkService it was built with. Every method first checks IsServiceRunning, calls the
 * matching service operation and, for saves, copies the returned DiagnosticInfo with
 * CloneDiagnosticInfo. When the service is not running, saves return a Bad result with
 * "res_FailedToSaveData" and the read returns null. Exceptions are logged, and saves turn them
 * into a result with the same key and the exception in Data, so save callers receive a result
 * object rather than an exception.
 */
using System;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.WCFClient
{
    /// <summary>
    ///WcfPreferenceSettingModel class that implements IPreferenceSettingModel interface.
    /// </summary>
    internal class WcfPreferenceSettingModel : IPreferenceSettingModel
    {
        #region Private Variables

        /// <summary>
        /// IsServiceRunning and PipeProxy are read from this service at call time, so a model
        /// obtained before ReConnect uses whatever proxy the service holds now.
        /// </summary>
        private WcfNetworkService _WcfNetworkService;

        #endregion

        #region Constructor
        public WcfPreferenceSettingModel(WcfNetworkService wcfNetworkService)
        {
            _WcfNetworkService = wcfNetworkService;
        }
        #endregion

        #region IPreferenceSettingModel Members

        /// <summary>
        /// Returns the Preference details.
        /// </summary>
        public Preference GetPreferenceSetting()
        {
            // The service's Preference is returned as received, with no clone step, unlike the
            // save methods' results; null comes back when the service is not running or the call
            // throws.
            Preference preference = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // IsServiceRunning is false whenever the proxy is null, so PipeProxy is
                    // non-null at the moment of the check.
                    preference = _WcfNetworkService.PipeProxy.GetPreference();
                }
                else
                {
                    preference = null;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception occurred while GetPreferenceSetting", ex);
            }
            return preference;
        }

        /// <summary>
        /// Saves the preference values.
        /// </summary>
        public DiagnosticInfo SavePreferenceSetting(Preference prefernce)
        {
            // Starts null so the catch block can tell whether a result already existed when the
            // exception occurred.
            DiagnosticInfo diagnosticInfo = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // The assignment happens only after both the service call and
                    // CloneDiagnosticInfo return, so an exception from either leaves
                    // diagnosticInfo null for the catch block.
                    diagnosticInfo = _WcfNetworkService.PipeProxy.SavePreference(prefernce).CloneDiagnosticInfo();
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                    diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception occurred while SavePreferenceSetting", ex);
                // Null whenever the service call or the copy threw, so the caller receives a new
                // Bad DiagnosticInfo rather than null.
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                }
                diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                // Data carries the exception object itself, so the caller can inspect it together
                // with the resource key.
                diagnosticInfo.Data = ex;

            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Save the RTSCAP Port Communication setting.
        /// </summary>
        public DiagnosticInfo SaveRTSACPCommunicationSetting(RTSACPSetting rtsACPSetting, string oldValue)
        {
            // Same pattern as SavePreferenceSetting; oldValue is forwarded untouched alongside the
            // new RTSACPSetting, and the stopped-service and failure results use the same resource
            // key.
            DiagnosticInfo diagnosticInfo = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.SaveRTSACPCommunicationSetting(rtsACPSetting, oldValue).CloneDiagnosticInfo();
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                    diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception occurred while SaveRTSACPCommunicationSetting", ex);
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                }
                diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                diagnosticInfo.Data = ex;

            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Save the XTE RS232 Port Communication setting.
        /// </summary>
        public DiagnosticInfo SaveXTERS232CommunicationSetting(XTERS232Setting iconmodbusSetting, string oldValue)
        {
            // Forwards the XTERS232Setting together with oldValue to the service's
            // SaveXTERS232CommunicationSetting; the results are built exactly as in the other save
            // methods.
            DiagnosticInfo diagnosticInfo = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.SaveXTERS232CommunicationSetting(iconmodbusSetting, oldValue).CloneDiagnosticInfo();
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                    diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception occurred while SaveModbusCommunicationSetting", ex);
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                }
                diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                diagnosticInfo.Data = ex;

            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Save the Modbus Port Communication setting.
        /// </summary>
        public DiagnosticInfo SaveModbusCommunicationSetting(ModbusSetting modbusSetting, string oldValue)
        {
            // Forwards the ModbusSetting together with oldValue; a stopped service gives a Bad
            // result without contacting the proxy.
            DiagnosticInfo diagnosticInfo = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.SaveModbusCommunicationSetting(modbusSetting, oldValue).CloneDiagnosticInfo();
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                    diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception occurred while SaveModbusCommunicationSetting", ex);
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                }
                diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                diagnosticInfo.Data = ex;

            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Save the Hart Modem  Communication setting.
        /// </summary>
        public DiagnosticInfo SaveHARTModemCommunicationSetting(HartModemSetting hartModemSetting)
        {
            // This method and the ones after it take no oldValue; only the new setting is sent to
            // the service.
            DiagnosticInfo diagnosticInfo = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.SaveHARTModemCommunicationSetting(hartModemSetting).CloneDiagnosticInfo();
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                    diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                }

            }
            catch (Exception ex)
            {
                // This Log.ErrorException overload receives only the message and the exception,
                // without the thread id and method name that the earlier methods pass.
                Log.ErrorException("Exception occurred while SaveHARTCommunicationSetting", ex);
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                }
                diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                diagnosticInfo.Data = ex;

            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Save the Hart Mux Communication setting.
        /// </summary>
        public DiagnosticInfo SaveHARTMuxCommunicationSetting(HartMuxSetting hartMuxSetting)
        {
            // Same flow as the HART modem save, sending the HartMuxSetting to the service's
            // SaveHARTMuxCommunicationSetting.
            DiagnosticInfo diagnosticInfo = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.SaveHARTMuxCommunicationSetting(hartMuxSetting).CloneDiagnosticInfo();
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                    diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception occurred while SaveHARTCommunicationSetting", ex);
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                }
                diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                diagnosticInfo.Data = ex;

            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Save the Velledex Fieldbus Communication setting.
        /// </summary>
        public DiagnosticInfo SaveVelledexFieldbusCommunicationSetting(VelledexFieldbusInterfaceSetting velledexFieldbusSetting)
        {
            // Same flow, sending the VelledexFieldbusInterfaceSetting to the service; the failure
            // result again carries the exception in Data.
            DiagnosticInfo diagnosticInfo = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.SaveVelledexFieldbusCommunicationSetting(velledexFieldbusSetting).CloneDiagnosticInfo();
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                    diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception occurred while SaveVelledexFieldbusCommunicationSetting", ex);
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                }
                diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                diagnosticInfo.Data = ex;

            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Save the NI card Communication setting.
        /// </summary>
        public DiagnosticInfo SaveNICardCommunicationSetting(FieldBusNICardSetting niCardSetting)
        {
            // Same flow, sending the FieldBusNICardSetting; a stopped service yields Bad with
            // "res_FailedToSaveData" and no proxy call.
            DiagnosticInfo diagnosticInfo = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.SaveNICardCommunicationSetting(niCardSetting).CloneDiagnosticInfo();
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                    diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception occurred while SaveNICardCommunicationSetting", ex);
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                }
                diagnosticInfo.AdditionalInfo = "res_FailedToSaveData";
                diagnosticInfo.Data = ex;

            }
            return diagnosticInfo;
        }
        #endregion
    }
}

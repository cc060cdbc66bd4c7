using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Defines a method for communication setting operation
    /// </summary>
    public interface IPreferenceSettingModel
    {
        /// <summary>
        /// Method for save the preference settings
        /// </summary>
        /// <param name="prefernce">Preference object</param>
        /// <returns>Returns true if saving preference setting is successful otherwise false</returns>
        DiagnosticInfo SavePreferenceSetting(Preference prefernce);
        /// <summary>
        /// Retrive existing preference setting
        /// </summary>
        /// <returns>Preference setting</returns>
        Preference GetPreferenceSetting();
        /// <summary>
        /// Modbus communication setting
        /// </summary>
        /// <param name="modbusSetting">Modbus setting object</param>
        /// <param name="oldValue">Old setting value</param>
        /// <returns>Returns true if modbus communication setting saved successful otherwise false</returns>
        DiagnosticInfo SaveModbusCommunicationSetting(ModbusSetting modbusSetting, string oldValue);
        /// <summary>
        /// XTE RS-232 communication setting
        /// </summary>
        /// <param name="xtemodbusSetting">XTE RS-232 setting object</param>
        /// <param name="oldValue">Old setting value</param>
        /// <returns>Returns true if xte rs232 communication setting saved successful otherwise false</returns>
        DiagnosticInfo SaveXTERS232CommunicationSetting(XTERS232Setting xtemodbusSetting, string oldValue);
        /// <summary>
        /// RTSACP communication setting
        /// </summary>
        /// <param name="rtsACPSetting">RTSACP communication setting to be set</param>
        /// <param name="oldValue">Old setting value</param>
        /// <returns>Returns true if Saving RTSACP setting is successful otherwise false</returns>
        DiagnosticInfo SaveRTSACPCommunicationSetting(RTSACPSetting rtsACPSetting, string oldValue);
        /// <summary>
        /// HART modem communication setting
        /// </summary>
        /// <param name="hartModemSetting">HART modem communication setting hold hart modem information</param>
        /// <returns>Returns true if Saving HART modem setting is successful otherwise false</returns>
        DiagnosticInfo SaveHARTModemCommunicationSetting(HartModemSetting hartModemSetting);
        /// <summary>
        /// HART multiplexer communication setting
        /// </summary>
        /// <param name="hartMuxSetting">HART multiplexer communication setting hold hart multiplexer information</param>
        /// <returns>Returns true if Saving HART multiplexer setting is successful otherwise false</returns>
        DiagnosticInfo SaveHARTMuxCommunicationSetting(HartMuxSetting hartMuxSetting);
        /// <summary>
        /// Velledex Fieldbus communication setting
        /// </summary>
        /// <param name="velledexFieldbusSetting">Velledex Fieldbus communication setting hold Velledex Fieldbus information</param>
        /// <returns>Returns true if Saving Velledex Fieldbus setting is successful otherwise false</returns>
        DiagnosticInfo SaveVelledexFieldbusCommunicationSetting(VelledexFieldbusInterfaceSetting velledexFieldbusSetting);

        /// <summary>
        /// NI-CARD communication setting
        /// </summary>
        /// <param name="niCardSetting">NI-CARD communication setting hold NI-CARD information</param>
        /// <returns>Returns true if Saving NI-CARD setting is successful otherwise false</returns>
        DiagnosticInfo SaveNICardCommunicationSetting(FieldBusNICardSetting niCardSetting);
    
    }
}

using System;
using System.Xml.Serialization;
using SOLRELIO.Util;

namespace SOLRELIO.Data
{
    /// <summary>
    /// The preference for application
    /// </summary>
    [XmlRoot("Preferences")]
    public class Preference : IDisposable
    {
        /// <summary>
        /// Gets or sets the audit log setting.
        /// </summary>
        /// <value>The audit log setting.</value>
        [XmlElement]
        public AuditLogSetting AuditLogSetting { get; set; }

        /// <summary>
        /// Gets or sets the E mail setting.
        /// </summary>
        /// <value>The E mail setting.</value>
        [XmlElement]
        public EMailSetting EMailSetting { get; set; }

        /// <summary>
        /// Gets or sets the general setting.
        /// </summary>
        /// <value>The general setting.</value>
        [XmlElement]
        public GeneralSetting GeneralSetting { get; set; }

        /// <summary>
        /// Gets or sets the language setting.
        /// </summary>
        /// <value>The language setting.</value>
        [XmlElement]
        public LanguageSetting LanguageSetting { get; set; }

        /// <summary>
        /// Gets or sets the report setting.
        /// </summary>
        /// <value>The report setting.</value>
        [XmlElement]
        public ReportSetting ReportSetting { get; set; }

        /// <summary>
        /// Gets or sets the scheduler setting.
        /// </summary>
        /// <value>The scheduler setting.</value>
        [XmlElement]
        public SchedulerSetting SchedulerSetting { get; set; }

        /// <summary>
        /// Gets or sets the default file path setting.
        /// </summary>
        /// <value>The default file path setting.</value>
        [XmlElement]
        public DefaultFilePathSetting DefaultFilePathSetting { get; set; }

        /// <summary>
        /// Gets or sets the communication setting.
        /// </summary>
        /// <value>The communication setting.</value>
        [XmlElement]
        public CommunicationSetting CommunicationSetting { get; set; }

        /// <summary>
        /// Gets or sets the update setting.
        /// </summary>
        /// <value>The update setting.</value>
        [XmlElement]
        public UpdateSetting UpdateSetting { get; set; }

        #region IDisposable Members

        /// <summary>
        /// The parameterless Dispose does nothing; only Dispose(true) clears the settings.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose(bool isDisposable)
        {
            // With false nothing is cleared and finalization is not suppressed.
            if (isDisposable)
            {
                // Each collection is emptied before its reference is dropped, so any view still
                // bound to it gets a reset notice.
                ClearPreferenceValue();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Every section is checked for null first, so calling this on a partly loaded or already
        /// cleared object does not throw.
        /// </summary>
        private void ClearPreferenceValue()
        {
            if (CommunicationSetting != null)
            {
                if (CommunicationSetting.HartModemSettings != null)
                {
                    CommunicationSetting.HartModemSettings.Clear();
                    CommunicationSetting.HartModemSettings = null;
                }
                if (CommunicationSetting.HartMuxSettings != null)
                {
                    CommunicationSetting.HartMuxSettings.Clear();
                    CommunicationSetting.HartMuxSettings = null;
                }
                if (CommunicationSetting.ModbusSettings != null)
                {
                    CommunicationSetting.ModbusSettings.Clear();

                    CommunicationSetting.ModbusSettings = null;
                }
                if (CommunicationSetting.XTERS232Settings != null)
                {
                    CommunicationSetting.XTERS232Settings.Clear();
                    CommunicationSetting.XTERS232Settings = null;
                }
                if (CommunicationSetting.RTSACPSettings != null)
                {
                    CommunicationSetting.RTSACPSettings.Clear();
                    CommunicationSetting.RTSACPSettings = null;
                }
                if (CommunicationSetting.VelledexFieldbusInterfacesettings != null)
                {
                    CommunicationSetting.VelledexFieldbusInterfacesettings.Clear();
                    CommunicationSetting.VelledexFieldbusInterfacesettings = null;
                }
                if (CommunicationSetting.FieldBusNIcardSettings != null)
                {
                    CommunicationSetting.FieldBusNIcardSettings.Clear();
                    CommunicationSetting.FieldBusNIcardSettings = null;
                }
                // The DTM settings are single objects, not collections, so they are only dropped.
                if (CommunicationSetting.HartDTMSetting != null)
                {
                    CommunicationSetting.HartDTMSetting = null;
                }
                if (CommunicationSetting.FFDTMSetting != null)
                {
                    CommunicationSetting.FFDTMSetting = null;
                }
                // The Bluetooth and Lantavo Assistant collections are not emptied here; they go
                // away with this reference.
                CommunicationSetting = null;
            }
            // DefaultFilePathSetting is not cleared and stays set after disposal.
            LanguageSetting = null;
            ReportSetting = null;
            SchedulerSetting = null;
            AuditLogSetting = null;
            EMailSetting = null;
            GeneralSetting = null;
            UpdateSetting = null;
        }
        #endregion

    }
    /// <summary>
    /// The preference for audit log
    /// </summary>
    public class AuditLogSetting
    {
        /// <summary>
        /// Gets or sets the max size.
        /// </summary>
        /// <value>The max size.</value>
        [XmlAttribute("maxSize")]
        public int MaxSize { get; set; }
    }

    /// <summary>
    /// The preference for E Mail
    /// </summary>
    public class EMailSetting
    {
        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        /// <value>The server.</value>
        [XmlAttribute("server")]
        public int Server { get; set; }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>The protocol.</value>
        [XmlAttribute("protocol")]
        public string Protocol { get; set; }

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        /// <value>The user ID.</value>
        [XmlAttribute("userID")]
        public string UserID { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [XmlAttribute("password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// The preference for General
    /// </summary>
    public class GeneralSetting
    {
        /// <summary>
        /// Gets or sets a value indicating whether [show only device supported by EIMlink].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show only device supported by EIMlink]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("showOnlyDeviceSupportedByEIMlink")]
        public bool ShowOnlyDeviceSupportedByEIMlink { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show network tree collapsed on startup].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show network tree collapsed on startup]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("showNetworkTreeCollapsedOnStartup")]
        public bool ShowNetworkTreeCollapsedOnStartup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is digital indicator].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is digital indicator]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("isDigitalIndicator")]
        public bool IsDigitalIndicator { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is RDM slave in background].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is RDM slave in background]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("isRDMSlaveInBackground")]
        public bool IsRDMSlaveInBackground { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is raw value in position dial].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is raw value in position dial]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("isRawValueInPositionDial")]
        public bool IsRawValueInPositionDial { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is temperaturein deg fahrenheit].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is temperaturein deg fahrenheit]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("isTemperatureinDegFahrenheit")]
        public bool IsTemperatureinDegFahrenheit { get; set; }

        /// <summary>
        /// Written as the XML attribute "rememberedFilePath"; renaming the attribute stops old
        /// preference files from loading this value.
        /// </summary>
        [XmlAttribute("rememberedFilePath")]
        public string RememberedFilePath { get; set; }
    }



    /// <summary>
    /// The preference for Langauge
    /// </summary>
    public class LanguageSetting
    {
        /// <summary>
        /// Gets or sets the default language.
        /// </summary>
        /// <value>The default language.</value>
        [XmlAttribute("defaultLanguage")]
        public string DefaultLanguage { get; set; }
    }

    /// <summary>
    /// The preference for Report
    /// </summary>
    public class ReportSetting
    {
        /// <summary>
        /// Gets or sets the size of the paper.
        /// </summary>
        /// <value>The size of the paper.</value>
        [XmlAttribute("paperSize")]
        public int PaperSize { get; set; }

        /// <summary>
        /// Gets or sets the default path.
        /// </summary>
        /// <value>The defalut path.</value>
        [XmlAttribute("defalutPath")]
        public string DefalutPath { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [XmlAttribute("type")]
        public int Type { get; set; }
    }

    /// <summary>
    /// The preference for Default File Path
    /// </summary>
    public class DefaultFilePathSetting
    {
        /// <summary>
        /// The attribute names keep the "defaul" spelling, and changing them would orphan values in
        /// saved files.
        /// </summary>
        [XmlAttribute("defaulCFGFilePath")]
        public string DefaulCFGFilePath { get; set; }

        [XmlAttribute("defaulCustomCFGFilePath")]
        public string DefaulCustomCFGFilePath { get; set; }

        [XmlAttribute("defaulINIFilePath")]
        public string DefaulINIFilePath { get; set; }

        [XmlAttribute("defaultExportINIFolderPath")]
        public string DefaultExportINIFolderPath { get; set; }

        /// <summary>
        /// Stored as a plain integer; this class does not limit the range.
        /// </summary>
        [XmlAttribute("configurationRegionCode")]
        public int ConfigurationRegionCode { get; set; }
    }

    /// <summary>
    /// The preference for Scheduler
    /// </summary>
    public class SchedulerSetting
    {
        /// <summary>
        /// Gets or sets the scheduler log file's max size(MB).
        /// </summary>
        /// <value>The size of the max.</value>
        [XmlAttribute("purgeLog")]
        public int PurgeLog { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable scheduler].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [enable scheduler]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("enableScheduler")]
        public bool EnableScheduler { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of tasks.
        /// </summary>
        /// <value>The maximum number of tasks.</value>
        [XmlAttribute("maximumNumOfTasks")]
        public int MaximumNumOfTasks { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable all task type].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [enable all task type]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("enableAllTaskType")]
        public bool EnableAllTaskType { get; set; }
    }
    /// <summary>
    /// The preference for Update
    /// </summary>
    public class UpdateSetting
    {
        /// <summary>
        /// Kept as text, so this class does not check that it holds a date.
        /// </summary>
        [XmlAttribute("remindOn")]
        public string RemindOn { get; set; }
    }

    /// <summary>
    /// Members carry no XmlElement or XmlAttribute, so the serializer uses the property names as
    /// element names, and renaming one breaks saved files.
    /// </summary>
    public class CommunicationSetting
    {
        public CommunicationSetting()
        {
        }

        /// <summary>
        /// Gets or sets the modbus settings.
        /// </summary>
        /// <value>The modbus settings.</value>
        public ObservableCollectionEx<ModbusSetting> ModbusSettings { get; set; }

        /// <summary>
        /// Gets or sets the XTE RS232settings.
        /// </summary>
        /// <value>The XTE RS232settings.</value>
        public ObservableCollectionEx<XTERS232Setting> XTERS232Settings { get; set; }

        /// <summary>
        /// Gets or sets the RTS ACP settings.
        /// </summary>
        /// <value>The RTS ACP settings.</value>
        public ObservableCollectionEx<RTSACPSetting> RTSACPSettings { get; set; }


        /// <summary>
        /// Gets or sets the HART modem settings.
        /// </summary>
        /// <value>The HART modem settings.</value>
        public ObservableCollectionEx<HartModemSetting> HartModemSettings { get; set; }

        /// <summary>
        /// Gets or sets the HART mux settings.
        /// </summary>
        /// <value>The HART mux settings.</value>
        public ObservableCollectionEx<HartMuxSetting> HartMuxSettings { get; set; }

        /// <summary>
        /// Gets or sets the velledex fieldbus interfacesettings.
        /// </summary>
        /// <value>The velledex fieldbus interfacesettings.</value>
        public ObservableCollectionEx<VelledexFieldbusInterfaceSetting> VelledexFieldbusInterfacesettings { get; set; }

        /// <summary>
        /// Gets or sets the field bus NI cardsettings.
        /// </summary>
        /// <value>The field bus NICardsettings.</value>
        public ObservableCollectionEx<FieldBusNICardSetting> FieldBusNIcardSettings { get; set; }

        /// <summary>
        /// Gets or sets the Bluetooth COM port settings.
        /// </summary>
        /// <value>The Bluetooth COM port settings.</value>
        public ObservableCollectionEx<BluetoothSetting> BluetoothSettings { get; set; }

        /// <summary>
        /// Gets or sets the Lantavo Assistant COM port settings.
        /// </summary>
        /// <value>The Lantavo Assistant COM port settings.</value>
        public ObservableCollectionEx<LantavoAssistantSetting> LantavoAssistantSettings { get; set; }


        /// <summary>
        /// Gets or sets the HART DTMS etting.
        /// </summary>
        /// <value>The HART DTMS etting.</value>
        public HartDTMSetting HartDTMSetting { get; set; }

        /// <summary>
        /// Gets or sets the FFD TM setting.
        /// </summary>
        /// <value>The FFD TM setting.</value>
        public FFDTMSetting FFDTMSetting { get; set; }
    }

    /// <summary>
    /// The preference for ProtocolSetting
    /// </summary>
    public class ProtocolSetting
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the com port.
        /// </summary>
        /// <value>The com port.</value>
        [XmlAttribute("comPort")]
        public string ComPort { get; set; }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>The baud rate.</value>
        [XmlAttribute("baudRate")]
        public string BaudRate { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        [XmlAttribute("mode")]
        public int Mode { get; set; }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>The user.</value>
        [XmlAttribute("user")]
        public int User { get; set; }

        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        /// <value>The delay.</value>
        [XmlAttribute("delay")]
        public string Delay { get; set; }
    }

    /// <summary>
    /// Bluetooth setting
    /// </summary>
    public class BluetoothSetting : ProtocolSetting
    {
        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        [XmlAttribute("mode")]
        public new int Mode { get; set; }

        /// <summary>
        /// Gets or sets the Parity.
        /// </summary>
        /// <value>The Parity.</value>
        [XmlAttribute("parity")]
        public string Parity { get; set; }

        /// <summary>
        /// Gets or sets the StopBit.
        /// </summary>
        /// <value>The StopBit.</value>
        [XmlAttribute("stopBits")]
        public string StopBit { get; set; }

        /// <summary>
        /// Gets or sets the data bit.
        /// </summary>
        /// <value>The data bit.</value>
        [XmlAttribute("dataBits")]
        public string DataBit = "8";
        /// <summary>
        /// Gets or sets the Delay.
        /// </summary>
        /// <value>The Delay.</value>
        [XmlAttribute("delay")]
        public new string Delay { get; set; }
        /// <summary>
        /// Gets or sets the BT device address
        /// </summary>
        public string BT_DeviceAddress { get; set; }
        /// <summary>
        /// Without an attribute this and the device address are written as child elements, not
        /// attributes.
        /// </summary>
        public string BT_Name { get; set; }
        /// <summary>
        /// Runtime state only; it is never saved and reads back as false.
        /// </summary>
        [XmlIgnore]
        public bool IsEnable { get; set; }
    }
    /// <summary>
    /// Lantavo Assistant setting
    /// </summary>
    public class LantavoAssistantSetting : ProtocolSetting
    {
        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        [XmlAttribute("mode")]
        public new int Mode { get; set; }

        /// <summary>
        /// Saved as a child element, unlike the attribute-based fields inherited from the base
        /// class.
        /// </summary>
        public string BT_Name { get; set; }
        /// <summary>
        /// Not saved, so it is false after every load.
        /// </summary>
        [XmlIgnore]
        public bool IsEnable { get; set; }
    }

    /// <summary>
    /// Modbus setting
    /// </summary>
    public class ModbusSetting : ProtocolSetting
    {
        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>The baud rate.</value>
        [XmlAttribute("baudRate")]
        public new string BaudRate { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        [XmlAttribute("mode")]
        public new int Mode { get; set; }

        /// <summary>
        /// Gets or sets the Parity.
        /// </summary>
        /// <value>The Parity.</value>
        [XmlAttribute("parity")]
        public string Parity { get; set; }

        /// <summary>
        /// Gets or sets the StopBit.
        /// </summary>
        /// <value>The StopBit.</value>
        [XmlAttribute("stopBits")]
        public string StopBit { get; set; }

        /// <summary>
        /// Gets or sets the data bit.
        /// </summary>
        /// <value>The data bit.</value>
        [XmlAttribute("dataBits")]
        public string DataBit = "8";

        /// <summary>
        /// Gets or sets the Delay.
        /// </summary>
        /// <value>The Delay.</value>
        [XmlAttribute("delay")]
        public new string Delay { get; set; }

        /// <summary>
        /// Saved under the exact attribute name "IPAddress", whose casing differs from the camel
        /// case used elsewhere.
        /// </summary>
        [XmlAttribute("IPAddress")]
        public string IPAddress { get; set; }

        [XmlAttribute("IPPort")]
        public string IPPort { get; set; }

        /// <summary>
        /// Only records whether encryption is wanted; nothing in this class applies it.
        /// </summary>
        [XmlAttribute("isEncrypted")]
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// Runtime connection state, left out of the saved file.
        /// </summary>
        [XmlIgnore]
        public State State { get; set; }

        /// <summary>
        /// Kept as free text; this class does not parse or check the range.
        /// </summary>
        [XmlAttribute("PollingRange")]
        public string PollingRange { get; set; }
    }

    /// <summary>
    /// XTE RS232 setting
    /// </summary>
    public class XTERS232Setting : ProtocolSetting
    {
        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>The baud rate.</value>
        [XmlAttribute("baudRate")]
        public new string BaudRate { get; set; }

        /// <summary>
        /// Gets or sets the parity.
        /// </summary>
        /// <value>The parity.</value>
        [XmlAttribute("parity")]
        public string Parity { get; set; }

        /// <summary>
        /// Gets or sets the stop bit.
        /// </summary>
        /// <value>The stop bit.</value>
        [XmlAttribute("stopBits")]
        public string StopBit { get; set; }

        /// <summary>
        /// Gets or sets the operator ID.
        /// </summary>
        /// <value>The operator ID.</value>
        [XmlAttribute("operatorID")]
        public string OperatorID { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [XmlAttribute("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        /// <value>The delay.</value>
        [XmlAttribute("delay")]
        public new string Delay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [bluetooth COM port].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [bluetooth COM port]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("bluetoothCOMPort")]
        public bool BluetoothCOMPort { get; set; }

        /// <summary>
        /// State is runtime only and is not saved.
        /// </summary>
        [XmlIgnore]
        public State State { get; set; }
    }

    /// <summary>
    /// RTS ACP setting
    /// </summary>
    public class RTSACPSetting : ProtocolSetting
    {
        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        /// <value>The delay.</value>
        [XmlAttribute("delay")]
        public new string Delay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [bluetooth COM port].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [bluetooth COM port]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("bluetoothCOMPort")]
        public bool BluetoothCOMPort { get; set; }

        /// <summary>
        /// Not saved; reset on each load.
        /// </summary>
        [XmlIgnore]
        public State State { get; set; }

        /// <summary>
        /// Parity and stop bits are declared only here and not in the base class, so other protocol
        /// types lack them.
        /// </summary>
        [XmlAttribute("parity")]
        public string Parity { get; set; }

        [XmlAttribute("stopBits")]
        public string StopBit { get; set; }
    }

    /// <summary>
    /// Hart Modem setting
    /// </summary>
    public class HartModemSetting : ProtocolSetting
    {
        /// <summary>
        /// Gets or sets the type of the master.
        /// </summary>
        /// <value>The type of the master.</value>
        [XmlAttribute("masterType")]
        public string MasterType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [multi drop enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [multi drop enabled]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("multiDropEnabled")]
        public bool MultiDropEnabled { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [XmlIgnore]
        public State State { get; set; }

        /// <summary>
        /// Kept as text with no parsing here.
        /// </summary>
        [XmlAttribute("PollingRange")]
        public string PollingRange { get; set; }
    }

    /// <summary>
    /// The timeout is kept as text, so callers must parse it and handle bad input.
    /// </summary>
    public class HartDTMSetting
    {
        [XmlAttribute("communicationTimeout")]
        public string CommunicationTimeout { get; set; }

    }

    /// <summary>
    /// Same shape as the HART DTM setting, saved as a separate element.
    /// </summary>
    public class FFDTMSetting
    {
        [XmlAttribute("communicationTimeout")]
        public string CommunicationTimeout { get; set; }
    }

    /// <summary>
    /// Hart Mux setting
    /// </summary>
    public class HartMuxSetting : ProtocolSetting
    {
        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>The baud rate.</value>
        [XmlAttribute("baudRate")]
        public new string BaudRate { get; set; }

        /// <summary>
        /// Gets or sets the type of the master.
        /// </summary>
        /// <value>The type of the master.</value>
        [XmlAttribute("masterType")]
        public string MasterType { get; set; }

        /// <summary>
        /// Gets or sets the acceleration.
        /// </summary>
        /// <value>The acceleration.</value>
        [XmlAttribute("acceleration")]
        public string Acceleration { get; set; }

        /// <summary>
        /// Gets or sets the scanfor multiplexer sat address range.
        /// </summary>
        /// <value>The address range for the multiplexer sat.</value>
        [XmlAttribute("scanforMultiplexerSatAddressRange")]
        public string ScanforMultiplexerSatAddressRange { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [multi drop enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [multi drop enabled]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("multiDropEnabled")]
        public bool MultiDropEnabled { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [XmlIgnore]
        public State State { get; set; }

        /// <summary>
        /// Saved under the attribute name "PollingRange", which casing must match in existing
        /// files.
        /// </summary>
        [XmlAttribute("PollingRange")]
        public string PollingRange { get; set; }
    }

    /// <summary>
    /// Field Bus NI adapter setting
    /// </summary>
    public class FieldBusNICardSetting
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [NI card enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [NI card enabled]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("nICardEnabled")]
        public bool NICardEnabled { get; set; }


        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [XmlIgnore]
        public State State { get; set; }
    }

    /// <summary>
    /// Velledex Fieldbus Interface setting
    /// </summary>
    public class VelledexFieldbusInterfaceSetting
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [Velledex Fieldbus Interface enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [Velledex Fieldbus Interface enabled]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("velledexFieldbusInterfaceEnabled")]
        public bool VelledexFieldbusInterfaceEnabled { get; set; }

        /// <summary>
        /// The attribute name "allowPowerMode" differs from the property name; keep it as it is so
        /// saved values still load.
        /// </summary>
        [XmlAttribute("allowPowerMode")]
        public bool AllowPoweredMode { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [XmlIgnore]
        public State State { get; set; }
    }
}

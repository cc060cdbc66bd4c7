/*
 * Keeps one Preference object in memory for the service and persists it as XML in
 * PreferenceSetting.xml, whose path comes from App.GetAbsoultePath. The constructor loads that
 * file once, or builds a default Preference when the file is absent; after that, every read
 * returns the in-memory object and every successful change rewrites the whole file.
 * SavePreferenceSetting replaces the general sections wholesale. Each communication-device list is
 * edited one entry at a time through a public Save method, which uses the entry's State to pick a
 * private Add, Update or Delete helper. Those helpers check for clashes on ComPort, IPPort or ID
 * and report the outcome as a DiagnosticInfo whose AdditionalInfo carries a res_ key, and the file
 * is written only when that outcome is Good.
 */
using SOLRELIO.Application;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;
using System;
using System.IO;
using System.Linq;

namespace SOLRELIO.WCFService
{
    /// <summary>
    /// Each instance reads the preference file only in its constructor, so a change that another
    /// instance writes to the same file is not seen by this one afterwards.
    /// </summary>
    public class PreferenceSettingModel : IPreferenceSettingModel
    {
        /// <summary>
        /// Holds the whole preference tree. DeSerializePreference sets it, the Save methods change
        /// it in place, SerializePreferenceSetting writes it out whole, and GetPreferenceSetting
        /// hands out this same reference.
        /// </summary>
        private Preference _Preference;
        #region PreferenceSettingContract Members

        /// <summary>
        /// Loading happens here, before any other member can run, so every method can rely on
        /// _Preference having been assigned. If reading or deserializing the file throws, the
        /// exception leaves the constructor and no instance is created.
        /// </summary>
        public PreferenceSettingModel()
        {
            DeSerializePreference();
        }

        /// <summary>
        /// Serializes the current _Preference with Serializer&lt;Preference&gt; and writes the text
        /// to PreferenceSetting.xml, replacing earlier content because the StreamWriter path
        /// constructor opens the file for overwrite. Failures are not thrown to the caller: they
        /// set the result to Bad, with the exception message in AdditionalInfo and the exception
        /// object in Data.
        /// </summary>
        private DiagnosticInfo SerializePreferenceSetting()
        {
            // The result starts as Good, and only the catch block below turns it to Bad.
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            TextWriter writer = null;
            try
            {
                // Serialization runs before the file is opened, so an exception at this step
                // leaves the existing file exactly as it was.
                string xmlString = Serializer<Preference>.SerializeObject(_Preference);
                // The path is resolved the same way as in DeSerializePreference, so loading and
                // saving address the same file.
                writer = new StreamWriter(App.GetAbsoultePath("PreferenceSetting.xml"));
                if (writer != null)
                {
                    writer.Write(xmlString);
                }
            }
            catch (Exception ex)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = ex.Message;
                statusCode.Data = ex;
            }
            finally
            {
                // The finally block runs on success and failure alike, so the stream is flushed
                // and released even when Write throws. If the StreamWriter constructor itself
                // failed, writer is still null and there is nothing to close.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                    writer.Dispose();
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Fills _Preference from the XML file when it exists and from built-in defaults otherwise.
        /// The defaults are not written to disk here; the file first appears when some save
        /// succeeds.
        /// </summary>
        private void DeSerializePreference()
        {
            var fileAbsolutePath = App.GetAbsoultePath("PreferenceSetting.xml");
            if (!File.Exists(fileAbsolutePath))
            {
                // Every communication collection starts empty rather than null, so the Add helpers
                // can query and append to them without null checks. The DTM settings and the other
                // sections get fixed starting values, which stay in effect until
                // SavePreferenceSetting replaces them.
                _Preference = new Preference
                                  {
                                      AuditLogSetting = new AuditLogSetting { MaxSize = 100 },
                                      CommunicationSetting =
                                          new CommunicationSetting
                                              {
                                                  ModbusSettings = new ObservableCollectionEx<ModbusSetting>(),
                                                  XTERS232Settings = new ObservableCollectionEx<XTERS232Setting>(),
                                                  RTSACPSettings = new ObservableCollectionEx<RTSACPSetting>(),
                                                  HartModemSettings = new ObservableCollectionEx<HartModemSetting>(),
                                                  HartMuxSettings = new ObservableCollectionEx<HartMuxSetting>(),
                                                  VelledexFieldbusInterfacesettings = new ObservableCollectionEx<VelledexFieldbusInterfaceSetting>(),
                                                  FieldBusNIcardSettings = new ObservableCollectionEx<FieldBusNICardSetting>(),
                                                  BluetoothSettings = new ObservableCollectionEx<BluetoothSetting>(),
                                                  LantavoAssistantSettings=new ObservableCollectionEx<LantavoAssistantSetting>(),
                                                  HartDTMSetting = new HartDTMSetting { CommunicationTimeout = "20000"},
                                                  FFDTMSetting= new FFDTMSetting { CommunicationTimeout = "20000" }                                      
                                              },
                                      EMailSetting = new EMailSetting { Password = string.Empty, Protocol = "MAPI", UserID = string.Empty, Server = 1 },
                                      GeneralSetting =
                                          new GeneralSetting
                                              {
                                                  IsDigitalIndicator = false,
                                                  ShowNetworkTreeCollapsedOnStartup = false,
                                                  ShowOnlyDeviceSupportedByEIMlink = false,
                                                  IsRDMSlaveInBackground = true,
                                                  IsRawValueInPositionDial = false
                                              },
                                      LanguageSetting = new LanguageSetting { DefaultLanguage = Convert.ToString((int)Language.English) },
                                      ReportSetting = new ReportSetting { DefalutPath = string.Empty, PaperSize = 2, Type = 2 },
                                      SchedulerSetting = new SchedulerSetting(),
                                      DefaultFilePathSetting = new DefaultFilePathSetting { DefaulCFGFilePath = string.Empty, DefaulCustomCFGFilePath = string.Empty, DefaulINIFilePath = string.Empty, DefaultExportINIFolderPath = string.Empty,ConfigurationRegionCode = 0},
                                      UpdateSetting = new UpdateSetting()
                                  };
                // Returning here skips the file read below, which needs an existing path.
                return;
            }
            // The whole file is read into one string and handed to the deserializer. Neither
            // ReadToEnd nor DeserializeObject sits inside a try block, so any exception they raise
            // propagates out to the constructor.
            TextReader reader = new StreamReader(fileAbsolutePath);
            if (reader != null)
            {
                string preferenceText = reader.ReadToEnd();
                _Preference = Serializer<Preference>.DeserializeObject(preferenceText);
                reader.Close();
                reader.Dispose();
            }
        }

        /// <summary>
        /// Saves the preference setting.
        /// </summary>
        /// <param name="prefernce">The preference.</param>
        /// <returns></returns>
        public DiagnosticInfo SavePreferenceSetting(Preference prefernce)
        {
            // The incoming sections replace the stored ones by reference, so the caller's objects
            // become part of _Preference. From CommunicationSetting only HartDTMSetting and
            // FFDTMSetting are taken; the device lists stay as stored and change only through the
            // Save...CommunicationSetting methods. A null prefernce throws at once. A null
            // prefernce.CommunicationSetting throws at the HartDTMSetting line, after the earlier
            // sections have already been replaced in memory but before anything is written.
            _Preference.AuditLogSetting = prefernce.AuditLogSetting;
            _Preference.EMailSetting = prefernce.EMailSetting;
            _Preference.GeneralSetting = prefernce.GeneralSetting;
            _Preference.LanguageSetting = prefernce.LanguageSetting;
            _Preference.ReportSetting = prefernce.ReportSetting;
            _Preference.SchedulerSetting = prefernce.SchedulerSetting;
            _Preference.UpdateSetting = prefernce.UpdateSetting;
            _Preference.CommunicationSetting.HartDTMSetting = prefernce.CommunicationSetting.HartDTMSetting;
            _Preference.CommunicationSetting.FFDTMSetting = prefernce.CommunicationSetting.FFDTMSetting;
            _Preference.DefaultFilePathSetting = prefernce.DefaultFilePathSetting;
            // Here the write result itself is returned, so a failed file write reaches the caller
            // as Bad.
            return SerializePreferenceSetting();
        }

        /// <summary>
        /// Gets the preference setting.
        /// </summary>
        /// <returns></returns>
        public Preference GetPreferenceSetting()
        {
            // Returns the field itself. An in-process caller holding this reference sees, and can
            // alter, the same object that the Save methods modify.
            return _Preference;
        }

        #endregion PreferenceSettingContract Members

        #region Communication Settings Methods

        /// <summary>
        /// Modifies the Modbus communication setting.
        /// </summary>
        /// <param name="modbusSetting">The modbus setting.</param>
        /// <param name="oldValue">Value of the old.</param>
        /// <returns></returns>
        public DiagnosticInfo SaveModbusCommunicationSetting(ModbusSetting modbusSetting, string oldValue)
        {
            DiagnosticInfo statusCode = null;
            // State selects the operation: New adds, Edit updates, and any other value deletes the
            // entry matched by ID. The value returned by SerializePreferenceSetting is not
            // inspected, so the caller's status reflects only the in-memory change.
            if (modbusSetting.State == State.New)
            {
                statusCode = AddModbusCommunicationSetting(modbusSetting);
            }
            else if (modbusSetting.State == State.Edit)
            {
                statusCode = UpdateModbusCommunicationSetting(modbusSetting);
            }
            else
            {
                statusCode = DeleteModbusCommunicationSetting(modbusSetting);
            }
            // Rejected operations leave the collection untouched, so writing only on Good means
            // the file is rewritten only when memory actually changed.
            if (StatusCode.IsGood(statusCode.StatusCode))
            {
                SerializePreferenceSetting();
            }
            return statusCode;
        }

        /// <summary>
        /// Adds the modbus communication setting.
        /// </summary>
        /// <param name="modbusSetting">The modbus setting.</param>
        /// <returns>The diagnostic information.</returns>
        private DiagnosticInfo AddModbusCommunicationSetting(ModbusSetting modbusSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // ModbusRTU and ModbusASCII entries clash on ComPort; every other mode clashes on
            // IPPort. Both checks run against all stored entries, whatever their mode. For
            // example, with a stored entry on COM3, adding a ModbusRTU entry for COM3 finds it and
            // returns Bad with res_CommunicationSettingExist. An entry in any other mode is
            // compared only by IPPort, whatever its ComPort.
            if ((modbusSetting.Mode == (int)Mode.ModbusRTU || modbusSetting.Mode == (int)Mode.ModbusASCII ? _Preference.CommunicationSetting.ModbusSettings.Where(MS => MS.ComPort == modbusSetting.ComPort).FirstOrDefault() : _Preference.CommunicationSetting.ModbusSettings.Where(MS => MS.IPPort == modbusSetting.IPPort).FirstOrDefault()) != null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingExist";
            }
            else
            {
                // The caller's object itself is added to the list. No ID is assigned here, so
                // later Update and Delete calls depend on the ID the caller supplied.
                _Preference.CommunicationSetting.ModbusSettings.Add(modbusSetting);
            }
            return statusCode;
        }

        /// <summary>
        /// Updates the modbus communication setting.
        /// </summary>
        /// <param name="modbusSetting">The modbus setting.</param>
        /// <returns>The diagnostic information.</returns>
        private DiagnosticInfo UpdateModbusCommunicationSetting(ModbusSetting modbusSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // The entry to change is found by ID. An unknown ID yields Bad with
            // res_CommunicationSettingNotExist and changes nothing.
            ModbusSetting currentModbusSetting = _Preference.CommunicationSetting.ModbusSettings.Where(MS => MS.ID == modbusSetting.ID).FirstOrDefault();
            if (currentModbusSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotExist";
            }
            else
            {
                // Here ModbusRTUMaster joins ModbusRTU and ModbusASCII in being matched on
                // ComPort. Matching the entry being edited is allowed. With A (ID 1, COM3) and B
                // (ID 2, COM4), editing A to COM3 finds A itself and passes. Editing A to COM4
                // finds B, whose ID 2 differs from 1, and is rejected.
                ModbusSetting existingModbusSetting = (modbusSetting.Mode == (int)Mode.ModbusRTU || modbusSetting.Mode == (int)Mode.ModbusASCII || modbusSetting.Mode == (int)Mode.ModbusRTUMaster) ? _Preference.CommunicationSetting.ModbusSettings.Where(MS => MS.ComPort == modbusSetting.ComPort).FirstOrDefault() : _Preference.CommunicationSetting.ModbusSettings.Where(MS => MS.IPPort == modbusSetting.IPPort).FirstOrDefault();
                if (existingModbusSetting!= null && existingModbusSetting.ID != currentModbusSetting.ID)
                {
                    statusCode.StatusCode = StatusCode.Bad;
                    statusCode.AdditionalInfo = "res_CommunicationSettingExist";
                }
                else
                {
                    // Fields are copied onto the stored object rather than replacing it. Mode,
                    // ComPort and ID are not among them, so the stored entry keeps those values
                    // even though the clash check above used the incoming ComPort.
                    currentModbusSetting.BaudRate = modbusSetting.BaudRate;
                    currentModbusSetting.Delay = modbusSetting.Delay;
                    currentModbusSetting.IPAddress = modbusSetting.IPAddress;
                    currentModbusSetting.IPPort = modbusSetting.IPPort;
                    currentModbusSetting.Parity = modbusSetting.Parity;
                    currentModbusSetting.StopBit = modbusSetting.StopBit;
                    currentModbusSetting.IsEncrypted = modbusSetting.IsEncrypted;
                    currentModbusSetting.PollingRange = modbusSetting.PollingRange;
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Deletes the modbus communication setting.
        /// </summary>
        /// <param name="modbusSetting">The modbus setting.</param>
        /// <returns>The diagnostic information.</returns>
        private DiagnosticInfo DeleteModbusCommunicationSetting(ModbusSetting modbusSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // Deletion matches by ID only, so the other fields of the passed object need not match
            // the stored entry. A missing ID gives Bad with
            // res_CommunicationSettingNotDeleteExist.
            ModbusSetting orgmodbusSetting = _Preference.CommunicationSetting.ModbusSettings.Where(MS => MS.ID == modbusSetting.ID).FirstOrDefault();
            if (orgmodbusSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotDeleteExist";
            }
            else
            {
                _Preference.CommunicationSetting.ModbusSettings.Remove(orgmodbusSetting);
            }
            return statusCode;
        }

        /// <summary>
        /// Modifies the XTE RS232 communication setting.
        /// </summary>
        /// <param name="xteRS232Setting">The XTE RS232 setting.</param>
        /// <param name="oldValue">Value of the old.</param>
        /// <returns></returns>
        public DiagnosticInfo SaveXTERS232CommunicationSetting(XTERS232Setting xteRS232Setting, string oldValue)
        {
            DiagnosticInfo statusCode = null;
            // Uses the same State dispatch and write-on-Good rule as
            // SaveModbusCommunicationSetting: New adds, Edit updates, and any other state deletes
            // by ID.
            if (xteRS232Setting.State == State.New)
            {
                statusCode = AddXTERS232CommunicationSetting(xteRS232Setting);
            }
            else if (xteRS232Setting.State == State.Edit)
            {
                statusCode = UpdateXTERS232CommunicationSetting(xteRS232Setting);
            }
            else
            {
                statusCode = DeleteXTERS232CommunicationSetting(xteRS232Setting);
            }
            if (StatusCode.IsGood(statusCode.StatusCode))
            {
                SerializePreferenceSetting();
            }
            return statusCode;
        }

        /// <summary>
        /// Adds the XTE RS232 communication setting.
        /// </summary>
        /// <param name="xteRS232modbusSetting">The XTE RS232 setting.</param>
        /// <returns>The diagnostic information.</returns>
        private DiagnosticInfo AddXTERS232CommunicationSetting(XTERS232Setting xteRS232modbusSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            XTERS232Setting modbusSetting = null;
            
            // Only XTEASCII entries are checked for a ComPort clash. In any other mode
            // modbusSetting stays null, so the entry is added even when its port is already in
            // use.
            if (xteRS232modbusSetting.Mode == (int)Mode.XTEASCII)
            {
                modbusSetting = _Preference.CommunicationSetting.XTERS232Settings.Where(MS => MS.ComPort == xteRS232modbusSetting.ComPort).FirstOrDefault();
            }
            if (modbusSetting != null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingExist";
            }
            else
            {
                _Preference.CommunicationSetting.XTERS232Settings.Add(xteRS232modbusSetting);
            }
            return statusCode;
        }

        /// <summary>
        /// Updates the XTE RS232 communication setting.
        /// </summary>
        /// <param name="xteRS232Setting">The XTE RS232 setting.</param>
        /// <returns>The diagnostic information.</returns>
        private DiagnosticInfo UpdateXTERS232CommunicationSetting(XTERS232Setting xteRS232Setting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            XTERS232Setting modbusSetting = null;
            // Finds the stored entry by ID. An unknown ID ends with Bad and
            // res_CommunicationSettingNotExist before any port check.
            XTERS232Setting xteRS232CurrentSetting = _Preference.CommunicationSetting.XTERS232Settings.Where(MS => MS.ID == xteRS232Setting.ID).FirstOrDefault();
            if (xteRS232CurrentSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotExist";
            }
            else
            {
                // Applies the same mode rule as the Add helper. As with Modbus, the entry being
                // edited may match its own ComPort without being rejected.
                if (xteRS232Setting.Mode == (int)Mode.XTEASCII)
                {
                    modbusSetting = _Preference.CommunicationSetting.XTERS232Settings.Where(MS => MS.ComPort == xteRS232Setting.ComPort).FirstOrDefault();
                }
                if (modbusSetting != null && modbusSetting.ID != xteRS232CurrentSetting.ID)
                {
                    statusCode.StatusCode = StatusCode.Bad;
                    statusCode.AdditionalInfo = "res_CommunicationSettingExist";
                }
                else
                {
                    // The copied fields exclude Mode, ComPort and ID, so those keep their stored
                    // values after an edit.
                    xteRS232CurrentSetting.BaudRate = xteRS232Setting.BaudRate;
                    xteRS232CurrentSetting.Delay = xteRS232Setting.Delay;
                    xteRS232CurrentSetting.UserName = xteRS232Setting.UserName;
                    xteRS232CurrentSetting.OperatorID = xteRS232Setting.OperatorID;
                    xteRS232CurrentSetting.Parity = xteRS232Setting.Parity;
                    xteRS232CurrentSetting.StopBit = xteRS232Setting.StopBit;
                    xteRS232CurrentSetting.BluetoothCOMPort = xteRS232Setting.BluetoothCOMPort;
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Deletes the XTE RS232 communication setting.
        /// </summary>
        /// <param name="xteRS232Setting">The XTE RS232 setting.</param>
        /// <returns>The diagnostic information.</returns>
        private DiagnosticInfo DeleteXTERS232CommunicationSetting(XTERS232Setting xteRS232Setting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // Deletion matches by ID alone. A missing ID gives Bad with
            // res_CommunicationSettingNotDeleteExist and leaves the list unchanged.
            XTERS232Setting orgxteRS232Setting = _Preference.CommunicationSetting.XTERS232Settings.Where(MS => MS.ID == xteRS232Setting.ID).FirstOrDefault();
            if (orgxteRS232Setting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotDeleteExist";
            }
            else
            {
                _Preference.CommunicationSetting.XTERS232Settings.Remove(orgxteRS232Setting);
            }
            return statusCode;
        }

        /// <summary>
        /// Modifies the RTSACP communication setting.
        /// </summary>
        /// <param name="rtsACPSetting">The RTSACP setting.</param>
        /// <param name="oldValue">Value of the old.</param>
        /// <returns></returns>
        public DiagnosticInfo SaveRTSACPCommunicationSetting(RTSACPSetting rtsACPSetting, string oldValue)
        {
            DiagnosticInfo statusCode = null;
            // Uses the same State dispatch as the other serial saves, and writes the file only
            // when the chosen operation returns Good.
            if (rtsACPSetting.State == State.New)
            {
                statusCode = AddRTSACPCommunicationSetting(rtsACPSetting);
            }
            else if (rtsACPSetting.State == State.Edit)
            {
                statusCode = UpdateRTSACPCommunicationSetting(rtsACPSetting);
            }
            else
            {
                statusCode = DeleteRTSACPCommunicationSetting(rtsACPSetting);
            }
            if (StatusCode.IsGood(statusCode.StatusCode))
            {
                SerializePreferenceSetting();
            }
            return statusCode;
        }

        /// <summary>
        /// Adds the RTSACP communication setting.
        /// </summary>
        /// <param name="rtsACPSetting">The RTSACP setting.</param>
        /// <returns>The diagnostic information.</returns>
        private DiagnosticInfo AddRTSACPCommunicationSetting(RTSACPSetting rtsACPSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            RTSACPSetting currentSetting = null;
            
            // Only RTSACP mode triggers the ComPort clash check. Entries in other modes are added
            // without one.
            if (rtsACPSetting.Mode == (int)Mode.RTSACP)
            {
                currentSetting = _Preference.CommunicationSetting.RTSACPSettings.Where(MS => MS.ComPort == rtsACPSetting.ComPort).FirstOrDefault();
            }
            if (currentSetting != null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingExist";
            }
            else
            {
                _Preference.CommunicationSetting.RTSACPSettings.Add(rtsACPSetting);
            }
            return statusCode;
        }

        /// <summary>
        /// Updates the RTSACP communication setting.
        /// </summary>
        /// <param name="rtsACPSetting">The RTSACP setting.</param>
        /// <returns>The diagnostic information.</returns>
        private DiagnosticInfo UpdateRTSACPCommunicationSetting(RTSACPSetting rtsACPSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            RTSACPSetting currentSetting = null;
            // previousSetting is the stored entry matched by ID. currentSetting, filled below, is
            // whichever stored entry already uses the requested ComPort, and may be that same
            // entry.
            RTSACPSetting previousSetting =_Preference.CommunicationSetting.RTSACPSettings.Where(MS => MS.ID == rtsACPSetting.ID).FirstOrDefault();
            if (previousSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotExist";
            }
            else
            {
                if (rtsACPSetting.Mode == (int)Mode.RTSACP)
                {
                    currentSetting = _Preference.CommunicationSetting.RTSACPSettings.Where(MS => MS.ComPort == rtsACPSetting.ComPort).FirstOrDefault();
                }
                if (currentSetting != null && currentSetting.ID != previousSetting.ID)
                {
                    statusCode.StatusCode = StatusCode.Bad;
                    statusCode.AdditionalInfo = "res_CommunicationSettingExist";
                }
                else
                {
                    // Only Delay and BluetoothCOMPort are updated. Every other field of the stored
                    // entry, ComPort included, stays as it was.
                    previousSetting.Delay = rtsACPSetting.Delay;
                    previousSetting.BluetoothCOMPort = rtsACPSetting.BluetoothCOMPort;
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Deletes the RTSACP communication setting.
        /// </summary>
        /// <param name="rtsACPSetting">The RTSACP setting.</param>
        /// <returns>The diagnostic information.</returns>
        private DiagnosticInfo DeleteRTSACPCommunicationSetting(RTSACPSetting rtsACPSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // Deletion matches by ID alone. A missing ID gives Bad with
            // res_CommunicationSettingNotDeleteExist.
            RTSACPSetting orgrtsACPSetting = _Preference.CommunicationSetting.RTSACPSettings.Where(MS => MS.ID == rtsACPSetting.ID).FirstOrDefault();
            if (orgrtsACPSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotDeleteExist";
            }
            else
            {
                _Preference.CommunicationSetting.RTSACPSettings.Remove(orgrtsACPSetting);
            }
            return statusCode;
        }

        /// <summary>
        /// Dispatches HART modem entries by State like the other serial saves: New adds, Edit
        /// updates and any other state deletes, with the file rewritten only on Good.
        /// </summary>
        public DiagnosticInfo SaveHARTModemCommunicationSetting(HartModemSetting hartSetting)
        {
            DiagnosticInfo statusCode = null;
            if (hartSetting.State == State.New)
            {
                statusCode = AddHartModemCommunicationSetting(hartSetting);
            }
            else if (hartSetting.State == State.Edit)
            {
                statusCode = UpdateHartModemCommunicationSetting(hartSetting);
            }
            else
            {
                statusCode = DeleteHartModemCommunicationSetting(hartSetting);
            }
            if (StatusCode.IsGood(statusCode.StatusCode))
            {
                SerializePreferenceSetting();
            }
            return statusCode;
        }

        /// <summary>
        /// Follows the same dispatch and write-on-Good rule for HART multiplexer entries, using the
        /// HartMuxSettings list.
        /// </summary>
        public DiagnosticInfo SaveHARTMuxCommunicationSetting(HartMuxSetting HartSetting)
        {
            DiagnosticInfo statusCode = null;
            if (HartSetting.State == State.New)
            {
                statusCode = AddHartMuxCommunicationSetting(HartSetting);
            }
            else if (HartSetting.State == State.Edit)
            {
                statusCode = UpdateHartMuxCommunicationSetting(HartSetting);
            }
            else
            {
                statusCode = DeleteHartMuxCommunicationSetting(HartSetting);
            }
            if (StatusCode.IsGood(statusCode.StatusCode))
            {
                SerializePreferenceSetting();
            }
            return statusCode;
        }

        private DiagnosticInfo AddHartModemCommunicationSetting(HartModemSetting hartSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // HART modem entries clash on ComPort whatever their mode, so two entries can never be
            // added for the same port.
            if ((_Preference.CommunicationSetting.HartModemSettings.Where(MS => MS.ComPort == hartSetting.ComPort).FirstOrDefault()) != null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingExist";
            }
            else
            {
                _Preference.CommunicationSetting.HartModemSettings.Add(hartSetting);
            }
            return statusCode;
        }

        private DiagnosticInfo UpdateHartModemCommunicationSetting(HartModemSetting hartSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            HartModemSetting currentHartModemSetting = _Preference.CommunicationSetting.HartModemSettings.Where(MS => MS.ID == hartSetting.ID).FirstOrDefault();
            if (currentHartModemSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotExist";
            }
            else
            {
                // Runs the ComPort clash check while tolerating a match on the edited entry
                // itself, as in the Modbus update.
                HartModemSetting existingModbusSetting = _Preference.CommunicationSetting.HartModemSettings.Where(MS => MS.ComPort == hartSetting.ComPort).FirstOrDefault();
                if (existingModbusSetting != null && existingModbusSetting.ID != currentHartModemSetting.ID)
                {
                    statusCode.StatusCode = StatusCode.Bad;
                    statusCode.AdditionalInfo = "res_CommunicationSettingExist";
                }
                else
                {
                    // Unlike the Modbus and XTE updates, ComPort is copied here, so an edit can
                    // move the entry to a port no other entry uses. ID is written back with the
                    // same value it was matched on.
                    currentHartModemSetting.Delay = hartSetting.Delay;
                    currentHartModemSetting.Mode = hartSetting.Mode;
                    currentHartModemSetting.ComPort = hartSetting.ComPort;
                    currentHartModemSetting.ID = hartSetting.ID;
                    currentHartModemSetting.MultiDropEnabled = hartSetting.MultiDropEnabled;
                    currentHartModemSetting.MasterType = hartSetting.MasterType;
                    currentHartModemSetting.PollingRange = hartSetting.PollingRange;
                }
            }
            return statusCode;
        }

        private DiagnosticInfo DeleteHartModemCommunicationSetting(HartModemSetting hartSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // Deletion matches by ID alone. A missing ID gives Bad with
            // res_CommunicationSettingNotDeleteExist.
            HartModemSetting orgmodbusSetting = _Preference.CommunicationSetting.HartModemSettings.Where(MS => MS.ID == hartSetting.ID).FirstOrDefault();
            if (orgmodbusSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotDeleteExist";
            }
            else
            {
                _Preference.CommunicationSetting.HartModemSettings.Remove(orgmodbusSetting);
            }
            return statusCode;
        }

        private DiagnosticInfo AddHartMuxCommunicationSetting(HartMuxSetting hartSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // Multiplexer entries also clash on ComPort regardless of mode, and a rejected add
            // leaves the list unchanged.
            if ((_Preference.CommunicationSetting.HartMuxSettings.Where(MS => MS.ComPort == hartSetting.ComPort).FirstOrDefault()) != null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingExist";
            }
            else
            {
                _Preference.CommunicationSetting.HartMuxSettings.Add(hartSetting);
            }
            return statusCode;
        }

        private DiagnosticInfo UpdateHartMuxCommunicationSetting(HartMuxSetting hartSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            HartMuxSetting currentHartModemSetting = _Preference.CommunicationSetting.HartMuxSettings.Where(MS => MS.ID == hartSetting.ID).FirstOrDefault();
            if (currentHartModemSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotExist";
            }
            else
            {
                // The clash check passes when the only entry on the requested port is the one
                // being edited, so an edit that keeps the same port succeeds.
                HartMuxSetting existingHartMuxSetting = _Preference.CommunicationSetting.HartMuxSettings.Where(MS => MS.ComPort == hartSetting.ComPort).FirstOrDefault();
                if (existingHartMuxSetting != null && existingHartMuxSetting.ID != currentHartModemSetting.ID)
                {
                    statusCode.StatusCode = StatusCode.Bad;
                    statusCode.AdditionalInfo = "res_CommunicationSettingExist";
                }
                else
                {
                    // Copies the full set of editable fields, ComPort included, onto the stored
                    // object, which stays the same instance in the list.
                    currentHartModemSetting.BaudRate = hartSetting.BaudRate;
                    currentHartModemSetting.Delay = hartSetting.Delay;
                    currentHartModemSetting.Mode = hartSetting.Mode;
                    currentHartModemSetting.Acceleration = hartSetting.Acceleration;
                    currentHartModemSetting.ComPort = hartSetting.ComPort;
                    currentHartModemSetting.ID = hartSetting.ID;
                    currentHartModemSetting.MultiDropEnabled = hartSetting.MultiDropEnabled;
                    currentHartModemSetting.MasterType = hartSetting.MasterType;
                    currentHartModemSetting.ScanforMultiplexerSatAddressRange = hartSetting.ScanforMultiplexerSatAddressRange;
                    currentHartModemSetting.PollingRange = hartSetting.PollingRange;
                }
            }
            return statusCode;
        }

        private DiagnosticInfo DeleteHartMuxCommunicationSetting(HartMuxSetting hartSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // Deletion matches by ID alone. A missing ID gives Bad with
            // res_CommunicationSettingNotDeleteExist.
            HartMuxSetting orgmodbusSetting = _Preference.CommunicationSetting.HartMuxSettings.Where(MS => MS.ID == hartSetting.ID).FirstOrDefault();
            if (orgmodbusSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotDeleteExist";
            }
            else
            {
                _Preference.CommunicationSetting.HartMuxSettings.Remove(orgmodbusSetting);
            }
            return statusCode;
        }

        public DiagnosticInfo SaveVelledexFieldbusCommunicationSetting(VelledexFieldbusInterfaceSetting velledexFieldbusSetting)
        {
            // Starts as Bad, so a State other than New or Edit returns Bad with no AdditionalInfo
            // and no file write; these entries have no delete path here.
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Bad };
            if (velledexFieldbusSetting.State == State.New)
            {
                statusCode = AddVelledexFieldbusCommunicationSetting(velledexFieldbusSetting);
            }
            else if (velledexFieldbusSetting.State == State.Edit)
            {
                statusCode = UpdateVelledexFieldbusCommunicationSetting(velledexFieldbusSetting);
            }
            if (StatusCode.IsGood(statusCode.StatusCode))
            {
                SerializePreferenceSetting();
            }
            return statusCode;
        }
        public DiagnosticInfo SaveNICardCommunicationSetting(FieldBusNICardSetting niCardSetting)
        {
            // Only State.New is handled. Edit or any other state returns this initial Bad without
            // changing the list or writing the file.
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Bad };
            if (niCardSetting.State == State.New)
            {
                statusCode = AddNICardCommunicationSetting(niCardSetting);
            }
            if (StatusCode.IsGood(statusCode.StatusCode))
            {
                SerializePreferenceSetting();
            }
            return statusCode;
        }

        private DiagnosticInfo AddVelledexFieldbusCommunicationSetting(VelledexFieldbusInterfaceSetting velledexFieldbusSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // These entries clash on ID, not on a port: adding an ID already in the list is
            // rejected with res_CommunicationSettingExist.
            if ((_Preference.CommunicationSetting.VelledexFieldbusInterfacesettings.Where(MS => MS.ID == velledexFieldbusSetting.ID).FirstOrDefault()) != null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingExist";
            }
            else
            {
                _Preference.CommunicationSetting.VelledexFieldbusInterfacesettings.Add(velledexFieldbusSetting);
            }
            return statusCode;
        }

        private DiagnosticInfo UpdateVelledexFieldbusCommunicationSetting(VelledexFieldbusInterfaceSetting velledexFieldbusSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // Finds the stored entry by ID. An unknown ID gives Bad with
            // res_CommunicationSettingNotExist. Otherwise only AllowPoweredMode is copied onto the
            // stored object, and all its other fields are kept.
            VelledexFieldbusInterfaceSetting existingVelledexFieldbusInterfaceSetting = _Preference.CommunicationSetting.VelledexFieldbusInterfacesettings.Where(MS => MS.ID == velledexFieldbusSetting.ID).FirstOrDefault();
            if (existingVelledexFieldbusInterfaceSetting == null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingNotExist";
            }
            else
            {
                VelledexFieldbusInterfaceSetting checkVelledexFieldbusInterfaceSetting = _Preference.CommunicationSetting.VelledexFieldbusInterfacesettings.Where(MS => MS.ID == velledexFieldbusSetting.ID).FirstOrDefault();
                if (checkVelledexFieldbusInterfaceSetting != null && checkVelledexFieldbusInterfaceSetting.ID != existingVelledexFieldbusInterfaceSetting.ID)
                {
                    statusCode.StatusCode = StatusCode.Bad;
                    statusCode.AdditionalInfo = "res_CommunicationSettingExist";
                }
                else
                {
                    existingVelledexFieldbusInterfaceSetting.AllowPoweredMode = velledexFieldbusSetting.AllowPoweredMode;
                }
            }
            return statusCode;
        }

        private DiagnosticInfo AddNICardCommunicationSetting(FieldBusNICardSetting niCardSetting)
        {
            DiagnosticInfo statusCode = new DiagnosticInfo { StatusCode = StatusCode.Good };
            // NI card entries also clash on ID. When the ID is new, the passed object itself is
            // appended to FieldBusNIcardSettings.
            if ((_Preference.CommunicationSetting.FieldBusNIcardSettings.Where(MS => MS.ID == niCardSetting.ID).FirstOrDefault()) != null)
            {
                statusCode.StatusCode = StatusCode.Bad;
                statusCode.AdditionalInfo = "res_CommunicationSettingExist";
            }
            else
            {
                _Preference.CommunicationSetting.FieldBusNIcardSettings.Add(niCardSetting);
            }
            return statusCode;
        }
        #endregion Communication Settings Methods
    }

}

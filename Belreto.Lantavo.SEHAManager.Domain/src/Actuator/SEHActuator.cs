/*
 * Manages the connection to a SEHA actuator through a communication channel and the actuator
 * protocol. Connecting opens the channel, probes the user table object -5 and loads user lists
 * from objects -5, -9 and optionally -11. If the channel reports HasTimer, it then starts a
 * periodic timer whose tick re-probes the device and disconnects when the probe fails. After
 * login, the definition data in objects -1, -2 and -3 is read into one temporary file and loaded,
 * the serial number comes from -6, and the user id is written to -10. The timer is paused around
 * every object read and write through the Before/After hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Object;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol;
using Belreto.Lantavo.SEHAManager.Domain.Communication;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Security;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Models;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    public class SEHActuator : Actuator
    {
        #region Costruttori

        /// <summary>
        /// Registers the new instance as Actuator.CurrentActuator, so each call to Create replaces
        /// the current actuator.
        /// </summary>
        private SEHActuator()
        {
            Actuator.CurrentActuator = this;
            TempAdsFileFullName = "";
        }

        public static SEHActuator Create()
        {
            return new SEHActuator();
        }

        #endregion

        #region Properties

        public override ActuatorModel ActuatorID { get { return ActuatorModel.SEHA; } }

        /// <summary>
        /// Path of the temporary file holding the bytes of objects -1, -2 and -3, concatenated in
        /// that order. It stays empty until ReadADSFromActuator runs.
        /// </summary>
        public string TempAdsFileFullName { get; private set; }

        #endregion

        protected override void Connection(IDeviceInfo device)
        {
            try
            {
                // If the configured channel type is neither serial nor Bluetooth, no test runs and
                // OnLine keeps its earlier value; when that value is false, the channel is closed
                // without an error.
                TestConnection(device);

                if (!OnLine)
                    CloseCommunicationSystem();
            }
            catch (Exception Ex)
            {
                // Any failure during the test releases the timer and the channel before the
                // exception is rethrown.
                CloseCommunicationSystem();

                throw Ex;
            }
        }

        protected override void Disconnection()
        {
            CloseCommunicationSystem();
        }

        protected override void LoadCommunicationSystem(IDeviceInfo device)
        {
            // Sets the CommunicationChannel and ActuatorProtocol that every read and write in this
            // class goes through.
            CommunicationChannel = ChannelFactory.GetChannel(device);
            base.ActuatorProtocol = new ActuatorProtocol(base.CommunicationChannel);
        }

        protected override void CloseCommunicationSystem()
        {
            // The timer is stopped and disposed before the channel closes, so no further tick is
            // scheduled on a channel being shut. Checking for null allows repeated calls.
            if (channelTimer != null)
            {
                channelTimer.Change(Timeout.Infinite, Timeout.Infinite);
                channelTimer.Dispose();
                channelTimer = null;
            }

            OnLine = false;

            if (CommunicationChannel.isOpen)
                CommunicationChannel.CloseChannel();
        }

        #region Connection

        /// <summary>
        /// Non-null only after a successful connection on a channel whose HasTimer is true; it is
        /// cleared again by CloseCommunicationSystem.
        /// </summary>
        protected System.Threading.Timer channelTimer = null;
        private TimerCallback timerDelegate;

        private void TestConnection(IDeviceInfo device)
        {
            switch (ActuatorConfigurationManager.Ph_Channel)
            {
                case ChannelType.SerialPort232:
                case ChannelType.SerialPort485:
                    TestConnectionSerialPort(device);
                    break;
                case ChannelType.Bluetooth:
                    TestConnectionBluetooth(device);
                    break;
            }

            if (CommunicationChannel.HasTimer && OnLine)
            {
                timerDelegate = new TimerCallback(TimerChannelTick);

                // The first tick and the repeat interval both use ChannelTimerTimeout. The
                // callback runs on a thread-pool thread.
                channelTimer = new System.Threading.Timer(timerDelegate
                    , null
                    , ActuatorConfigurationManager.ChannelTimerTimeout
                    , ActuatorConfigurationManager.ChannelTimerTimeout);
            }
        }

        private void TestConnectionSerialPort(IDeviceInfo device)
        {
            try
            {
                // A channel that fails to open is closed and the original exception rethrown, so
                // no half-open channel is left.
                CommunicationChannel.OpenChannel(device);
            }
            catch (Exception Ex)
            {
                CloseCommunicationSystem();
                throw Ex;
            }

            // Object -5 is read once as a probe; on success it is read again to build the user
            // list. The -9 special users follow, and the -11 list only when CanRead_Meno11 allows
            // it. OnLine is set only after all of these succeed.
            if (ReadUserListObject())
            {
                SetUsers(ReadUsersObjectList());
                SetSpecialUsers(CalculateSpecialUsersObjectList());
                if (CanRead_Meno11())
                    SetSpecialUsersRW(ReadUsersRWObjectList());
                OnLine = true;
            }
            else
            {
                CloseCommunicationSystem();
                throw new ApplicationException(LanguageManager.GetString(LanguageManager.Message.CannotExtabilishConnectionReadingObj, "-5"));
            }
        }

        /// <summary>
        /// Bluetooth uses exactly the serial port sequence.
        /// </summary>
        private void TestConnectionBluetooth(IDeviceInfo device) { TestConnectionSerialPort(device); }

        /// <summary>
        /// Liveness check used by the timer tick. If object -4 exists in the loaded definitions,
        /// the control mode info is recalculated; otherwise -5 is probed. An exception is retried
        /// up to three times in total. A failed -5 probe returns false at once, because
        /// ReadUserListObject already does its own three attempts.
        /// </summary>
        public bool ReadConfigModeObjectIfAvailable()
        {
            int _retryCount = 0;
            int _maxRetryCount = 3;

            bool _res = false;
            while (_retryCount < _maxRetryCount)
            {
                try
                {
                    if (FindObject("-4") != null)
                    {
                        CalculateCurrentControlModeInfo();
                    }
                    else
                    {
                        if (!ReadUserListObject())
                            break;
                    }
                    _res = true;
                    break;
                }
                catch
                {
                    _retryCount++;
                    if (_retryCount >= _maxRetryCount)
                        _res = false;

                    continue;
                }
            }

            return _res;
        }

        /// <summary>
        /// Reads object -5 only to see whether the device answers; the data read is discarded. Up
        /// to three attempts run back to back with no delay, and the result is true as soon as one
        /// read completes without throwing.
        /// </summary>
        public bool ReadUserListObject()
        {
            int _retryCount = 0;
            int _maxRetryCount = 3;

            bool _resouceFindCorrect = false;
            while (_retryCount < _maxRetryCount)
            {
                try
                {
                    LowLevelObject _readObj = LowLevelObject.Create(-5,
                        false,
                        null,
                        AdsBlockParamType.TABLE,
                        "R",
                        "PSW_0", "", "");

                    base.ActuatorProtocol.ReadObject(_readObj);

                    _resouceFindCorrect = true;
                    break;
                }
                catch
                {
                    _retryCount++;
                    if (_retryCount >= _maxRetryCount)
                        _resouceFindCorrect = false;

                    continue;
                }
            }

            return _resouceFindCorrect;
        }

        public IList<UserInfo> ReadUsersObjectList()
        {
            IList<UserInfo> _res = new List<UserInfo>();
            try
            {
                LowLevelObject _readObj = LowLevelObject.Create(-5,
                    false,
                    null,
                    AdsBlockParamType.TABLE,
                    "R",
                    "PSW_0", "", "");
                base.ActuatorProtocol.ReadObject(_readObj);

                // Object -5 is parsed as a string table. Each row gives name, level and third
                // column from columns 0, 1 and 2, with column 1 converted to Int16. An empty table
                // gives an empty list.
                STRING_TABLE _ocRead = new STRING_TABLE(_readObj, "", "STRING", "*", "*", "*");
                DataTable _res1 = _ocRead.CalculateStringTableObject().TableData;
                if (_res1.Rows.Count > 0)
                {
                    foreach (DataRow dr in _res1.Rows)
                        _res.Add(UserInfo.Create(dr[0].ToString(), Convert.ToInt16(dr[1].ToString()), dr[2].ToString()));
                }
            }
            catch (Exception Ex)
            {
                // Read, parse and conversion failures all come out as one Exception, with the
                // cause kept as the inner exception.
                throw new Exception("Error parsing object -5 value", Ex);
            }
            return _res;
        }

        private IList<SpecialUserInfo> CalculateSpecialUsersObjectList()
        {
            IList<SpecialUserInfo> _res = new List<SpecialUserInfo>();
            try
            {
                LowLevelObject _readObj = LowLevelObject.Create(-9,
                    false,
                    null,
                    AdsBlockParamType.TABLE,
                    "R",
                    "PSW_0", "", "");
                base.ActuatorProtocol.ReadObject(_readObj);

                // Same parsing as for -5, but all three columns of -9 stay strings.
                STRING_TABLE _ocRead = new STRING_TABLE(_readObj, "", "STRING", "*", "*", "*");
                DataTable _res1 = _ocRead.CalculateStringTableObject().TableData;
                if (_res1.Rows.Count > 0)
                {
                    foreach (DataRow dr in _res1.Rows)
                        _res.Add(SpecialUserInfo.Create(dr[0].ToString(), dr[1].ToString(), dr[2].ToString()));
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Error parsing object -9 value", Ex);
            }

            return _res;
        }

        public IList<SpecialUserRWInfo> ReadUsersRWObjectList()
        {
            IList<SpecialUserRWInfo> _res = new List<SpecialUserRWInfo>();
            try
            {
                LowLevelObject _readObj = LowLevelObject.Create(-11,
                    false,
                    null,
                    AdsBlockParamType.TABLE,
                    "R",
                    "PSW_0", "", "");
                base.ActuatorProtocol.ReadObject(_readObj);

                // Same as the -5 list, with column 1 of object -11 converted to Int16.
                STRING_TABLE _ocRead = new STRING_TABLE(_readObj, "", "STRING", "*", "*", "*");
                DataTable _res1 = _ocRead.CalculateStringTableObject().TableData;
                if (_res1.Rows.Count > 0)
                {
                    foreach (DataRow dr in _res1.Rows)
                        _res.Add(SpecialUserRWInfo.Create(dr[0].ToString(), Convert.ToInt16(dr[1].ToString()), dr[2].ToString()));
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Error parsing object -11 value", Ex);
            }

            return _res;
        }

        #endregion

        #region Actuator Overrideable Methods Redo

        protected override void AfterLogin()
        {
            try
            {
                // The order matters: the definition file must be loaded from the temporary file
                // before -6 and -10 can be found as objects by the following calls.
                RaiseConnectionEvent(LanguageManager.GetString(LanguageManager.Message.ReadingDefinitionFileFromActuator));

                if (ReadADSFromActuator())
                {
                    LoadAds(TempAdsFileFullName);
                    RefreshSerial();
                    SendUserConnectionLog();
                }
                else
                    throw new Exception(Properties.Resources.ErrReadingADS);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private bool ReadADSFromActuator()
        {
            bool _res = false;
            try
            {
                // All three definition objects are TABLE reads with "R" and "PSW_0", each given
                // the longer Read_ADS_WaitingTime.
                LowLevelObject _objReadADS_Insts = LowLevelObject.Create(-1,
                    false,
                    null,
                    AdsBlockParamType.TABLE,
                    "R",
                    "PSW_0", "", "");
                _objReadADS_Insts.ReadWaitingTime = ActuatorConfigurationManager.Read_ADS_WaitingTime;

                LowLevelObject _objReadADS_Enums = LowLevelObject.Create(-2,
                    false,
                    null,
                    AdsBlockParamType.TABLE,
                    "R",
                    "PSW_0", "", "");
                _objReadADS_Enums.ReadWaitingTime = ActuatorConfigurationManager.Read_ADS_WaitingTime;

                LowLevelObject _objReadADS_Dir = LowLevelObject.Create(-3,
                    false,
                    null,
                    AdsBlockParamType.TABLE,
                    "R",
                    "PSW_0", "", "");
                _objReadADS_Dir.ReadWaitingTime = ActuatorConfigurationManager.Read_ADS_WaitingTime;



                // GetTempFileName creates a new empty file on every call. The path is stored
                // before any read, so after a failed read it points at a partial file.
                string _tempFilename = Path.GetTempFileName();

                TempAdsFileFullName = _tempFilename;

                #region Primo blocco
                try
                {
                    // Reads use DO_NOT_RESET_SECURITY. The first block opens the file with
                    // FileMode.Create, which truncates it, and the next two blocks append, so the
                    // file holds -1, then -2, then -3.
                    base.ActuatorProtocol.ReadObject(_objReadADS_Insts, ReadWriteObjectOptions.DO_NOT_RESET_SECURITY);
                    using (BinaryWriter bw = new BinaryWriter(File.Open(_tempFilename, FileMode.Create)))
                    {
                        bw.Write(_objReadADS_Insts.Bytes);
                    }
                }
                catch
                {
                    // The original exception is dropped, and only the id of the object that failed
                    // is reported.
                    throw new ApplicationException(LanguageManager.GetString(LanguageManager.Message.ErrorReadingObject, "-1"));
                }
                #endregion

                #region Secondo blocco
                try
                {
                    base.ActuatorProtocol.ReadObject(_objReadADS_Enums, ReadWriteObjectOptions.DO_NOT_RESET_SECURITY);
                    using (BinaryWriter bw = new BinaryWriter(File.Open(_tempFilename, FileMode.Append)))
                    {
                        bw.Write(_objReadADS_Enums.Bytes);
                    }
                }
                catch
                {
                    throw new ApplicationException(LanguageManager.GetString(LanguageManager.Message.ErrorReadingObject, "-2"));
                }
                #endregion

                #region Terzo blocco
                try
                {
                    base.ActuatorProtocol.ReadObject(_objReadADS_Dir, ReadWriteObjectOptions.DO_NOT_RESET_SECURITY);
                    using (BinaryWriter bw = new BinaryWriter(File.Open(_tempFilename, FileMode.Append)))
                    {
                        bw.Write(_objReadADS_Dir.Bytes);
                    }
                }
                catch
                {
                    throw new ApplicationException(LanguageManager.GetString(LanguageManager.Message.ErrorReadingObject, "-3"));
                }
                #endregion

                _res = true;
            }
            catch (Exception)
            {
                throw;
            }

            return _res;
        }

        protected override SecurityElementsInfo CalculateNonVisibleBlocks()
        {
            SecurityElementsInfo _res = new SecurityElementsInfo();
            try
            {
                // Object -7 lists hidden blocks. When it is not defined, an empty
                // SecurityElementsInfo is returned.
                IComplexObject _obj = FindObject("-7");
                if (_obj == null)
                    return _res;

                STRING_TABLE _nonVisibileBlockStringTable = _obj as STRING_TABLE;

                ReadObject(_nonVisibileBlockStringTable);

                _res = ActuatorSecurityManager.ParseHiddenBlocks(_nonVisibileBlockStringTable.CalculateStringTableObject().TableData);
            }
            catch (Exception)
            {
                // A read or parse failure turns off structure refresh and returns the empty
                // default instead of throwing.
                OverrideCanRefreshStructure(false);
            }

            return _res;
        }

        protected void SendUserConnectionLog()
        {
            try
            {
                // If -10 is not in the loaded definitions, nothing is sent.
                IComplexObject _obj = FindObject("-10");
                if (_obj == null)
                    return;

                (_obj as STRING_TABLE).Value = "A\tB\n" + SecurityManager.CurrentUserInfo.UserId + "\t" + "\n\n";

                // The value is set on the definition object first, and the low-level object for
                // -10 is fetched afterwards for the write.
                LowLevelObject _writeObj = GetLowLevelObject(-10);
                base.ActuatorProtocol.WriteObject(_writeObj);
            }
            catch (Exception Ex)
            {
                throw new Exception("Error writing object -10", Ex);
            }


        }

        public override void RefreshSerial()
        {
            try
            {
                LowLevelObject _readObj = this.GetLowLevelObject(-6);
                // The device is only read while online; offline, the value already held for -6 is
                // used.
                if (OnLine)
                    ActuatorProtocol.ReadObject(_readObj);

                StandardActuatorObject _serialObj = GetObject(-6);

                SerialNumber = _serialObj.Value.ToString();
            }

            catch
            {
                // Any failure leaves an empty serial, which the check below turns into
                // "Assistant".
                SerialNumber = "";
            }

            if (string.IsNullOrEmpty(SerialNumber))
                SerialNumber = "Assistant";
        }

        protected override void ActionBeforeImportAllObjectRawVal(IList<RawObject> objs)
        {

        }

        protected override void BeforeReadObject()
        {
            // The timer is paused so that no tick starts its own probe reads while this read is
            // under way. AfterReadObject resumes it with the full interval.
            if (CommunicationChannel.HasTimer)
                channelTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        protected override void AfterReadObject()
        {
            if (CommunicationChannel.HasTimer)
                channelTimer.Change(ActuatorConfigurationManager.ChannelTimerTimeout, ActuatorConfigurationManager.ChannelTimerTimeout);
        }

        protected override void BeforeWriteObject()
        {
            if (CommunicationChannel.HasTimer)
                channelTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Restarts the timer with the full ChannelTimerTimeout, counted from the end of the write.
        /// </summary>
        protected override void AfterWriteObject()
        {
            if (CommunicationChannel.HasTimer)
                channelTimer.Change(ActuatorConfigurationManager.ChannelTimerTimeout, ActuatorConfigurationManager.ChannelTimerTimeout);
        }

        protected void TimerChannelTick(object stateInfo)
        {
            // A failed probe, after its retries, triggers a full Disconnect from the timer thread.
            if (!ReadConfigModeObjectIfAvailable()) //Presumibile scollegamento
            {
                Disconnect();
            }
        }
        #endregion
    }
}

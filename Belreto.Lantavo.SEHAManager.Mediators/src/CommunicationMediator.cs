/*
 * Sits between callers and the actuator held by StarterMediator, turning actuator notifications
 * into DTO events and running the connect, login and offline-load steps. It is one lazily created
 * instance per process. Each public connect, login or offline call clears the message log,
 * attaches handlers to the current actuator's progress events, runs the actuator call, and
 * detaches those handlers in a finally block so repeated calls never stack subscriptions.
 * Connection status and object read/write handlers are attached once, when StarterMediator creates
 * an actuator, and detached just before it disposes one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.Enum;
using Belreto.Lantavo.SEHAManager.Domain.Communication;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using BT = Belreto.Lantavo.SEHAManager.Mediators.Bluetooth;
using Belreto.Lantavo.SEHAManager.Mediators.Properties;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess;

namespace Belreto.Lantavo.SEHAManager.Mediators
{
    public class CommunicationMediator
    {

        /// <summary>
        /// Lock object used only by Instance() to serialise the first creation.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// Volatile so a thread that reads the field outside the lock sees a fully constructed
        /// object rather than a partly published reference.
        /// </summary>
        private static volatile CommunicationMediator instance;

        /// <summary>
        /// Raised only while a serial or Bluetooth connect or a login is running, because its
        /// source handler is attached just for those calls; offline connects never raise it.
        /// </summary>
        public delegate void ActuatorSetupCompleteEventHandler();
        public event ActuatorSetupCompleteEventHandler ActuatorSetupCompleteEvent;

        /// <summary>
        /// Raised from the persistent status handler with the actuator serial number and the
        /// formatted ConnectionStatus text.
        /// </summary>
        public event ActuatorConnectedEventHandler ActuatorConnectedEvent;
        public delegate void ActuatorConnectedEventHandler(string serialNumber, string statusConnection);

        public event ActuatorDisconnectedEventHandler ActuatorDisconnectedEvent;
        public delegate void ActuatorDisconnectedEventHandler(string statusConnection);

        /// <summary>
        /// Carries every progress or error text forwarded from the actuator or from a failed login
        /// or offline structure refresh.
        /// </summary>
        public event ActuatorMessageEventHandler ActuatorMessageEvent;
        public delegate void ActuatorMessageEventHandler(ActuatorMessageDTO message);

        /// <summary>
        /// Read and write notifications carry only the object ID and short name, never the value.
        /// </summary>
        public event ActuatorObjectReadingEventHandler ActuatorObjectReadingEvent;
        public delegate void ActuatorObjectReadingEventHandler(ActuatorObjectDTO obj);

        public event ActuatorObjectWritingEventHandler ActuatorObjectWritingEvent;
        public delegate void ActuatorObjectWritingEventHandler(ActuatorObjectDTO obj);

        #region Singleton
        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check stops two threads that both saw null from each building an instance.
        /// </summary>
        public static CommunicationMediator Instance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new CommunicationMediator();
                    }
                }
            }
            return instance;
        }
        #endregion
        #region Private Constructor
        /// <summary>
        /// Because the class is a singleton, these StarterMediator subscriptions are made once and
        /// are never removed.
        /// </summary>
        private CommunicationMediator()
        {
            _LastOperationMessages = new List<ActuatorMessageDTO>();
            // Attaches the persistent status and object handlers to whichever actuator is current
            // when StarterMediator reports a new one, so the new actuator's events reach this
            // mediator.
            StarterMediator.Instance().ActuatorCreatedEvent += delegate
                                                                   {
                                                                       StarterMediator.Instance().CurrentActuator.StatusDisconnectedEvent += CurrentActuator_DisconnectedEvent;
                                                                       StarterMediator.Instance().CurrentActuator.StatusConnectedEvent += CurrentActuator_ConnectedEvent;
                                                                       StarterMediator.Instance().CurrentActuator.ObjectReadEvent += CurrentActuator_ObjectReadEvent;
                                                                       StarterMediator.Instance().CurrentActuator.ObjectWrittenEvent += CurrentActuator_ObjectWrittenEvent;
                                                                   };
            // Detaches the same four handlers before disposal; without this the disposed actuator
            // would keep references to the mediator and could still call into it.
            StarterMediator.Instance().BeforeActuatorDisposedEvent += delegate
                                                                              {
                                                                                  StarterMediator.Instance().CurrentActuator.ObjectReadEvent -= CurrentActuator_ObjectReadEvent;
                                                                                  StarterMediator.Instance().CurrentActuator.ObjectWrittenEvent -= CurrentActuator_ObjectWrittenEvent;
                                                                                  StarterMediator.Instance().CurrentActuator.StatusDisconnectedEvent -= CurrentActuator_DisconnectedEvent;
                                                                                  StarterMediator.Instance().CurrentActuator.StatusConnectedEvent -= CurrentActuator_ConnectedEvent;
                                                                              };
        }
        #endregion
        #region Public Const
        public enum CommunicationEnum
        {
            Serial, IrDa, Bluetooth
        };
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns whether the actuator is online after Connect returns, or false if any exception
        /// is thrown; throws ApplicationException when the configured channel is not RS232 or
        /// RS485.
        /// </summary>
        public bool ConnectToSerial()
        {
            // Cleared first so LastOperationMessages holds only messages from this attempt.
            _LastOperationMessages.Clear();
            if (ActuatorConfigurationManager.Ph_Channel == Domain.Communication.ChannelType.SerialPort232 || ActuatorConfigurationManager.Ph_Channel == Domain.Communication.ChannelType.SerialPort485)
            {
                try
                {
                    // Handlers go on before Connect so messages raised during the connection and
                    // structure load are forwarded as they happen.
                    StarterMediator.Instance().CurrentActuator.ConnectionEvent += CurrentActuator_ConnectionEvent;
                    StarterMediator.Instance().CurrentActuator.DisconnectionEvent += CurrentActuator_DisconnectionEvent;
                    StarterMediator.Instance().CurrentActuator.SetupCompleteEvent += CurrentActuator_OnActuatorSetupCompleteEvent;

                    StarterMediator.Instance().CurrentActuator.AdsParsingEvent += CurrentActuator_AdsParsingEvent;
                    StarterMediator.Instance().CurrentActuator.LoadEnumerationsEvent += CurrentActuator_LoadEnumerationsEvent;
                    StarterMediator.Instance().CurrentActuator.LoadObjectListEvent += CurrentActuator_LoadObjectListEvent;
                    StarterMediator.Instance().CurrentActuator.LoadObjectNamesEvent += CurrentActuator_LoadObjectNamesEvent;

                    // Serial connections pass a NoDeviceInfo, whereas the Bluetooth path builds a
                    // BluetoothDeviceInfo from the chosen device.
                    StarterMediator.Instance().CurrentActuator.Connect(new NoDeviceInfo());
                    // Read after Connect so that a Connect call which returns normally but leaves
                    // the actuator offline still yields false.
                    return StarterMediator.Instance().CurrentActuator.OnLine;
                }
                catch
                {
                    // The exception text is discarded here; the caller sees only the messages the
                    // actuator raised through the attached events.
                    return false;
                }
                finally
                {
                    // Runs on success, failure and exception alike, undoing exactly the seven
                    // subscriptions made above.
                    StarterMediator.Instance().CurrentActuator.AdsParsingEvent -= CurrentActuator_AdsParsingEvent;
                    StarterMediator.Instance().CurrentActuator.LoadEnumerationsEvent -= CurrentActuator_LoadEnumerationsEvent;
                    StarterMediator.Instance().CurrentActuator.LoadObjectListEvent -= CurrentActuator_LoadObjectListEvent;
                    StarterMediator.Instance().CurrentActuator.LoadObjectNamesEvent -= CurrentActuator_LoadObjectNamesEvent;

                    StarterMediator.Instance().CurrentActuator.ConnectionEvent -= CurrentActuator_ConnectionEvent;
                    StarterMediator.Instance().CurrentActuator.DisconnectionEvent -= CurrentActuator_DisconnectionEvent;
                    StarterMediator.Instance().CurrentActuator.SetupCompleteEvent -= CurrentActuator_OnActuatorSetupCompleteEvent; 
                }
            }
            // Reached only when the channel test fails; the try block always returns.
            throw new ApplicationException("Communication channel not supported!");
        }

        /// <summary>
        /// Same attach, connect and detach sequence as ConnectToSerial, but only for the Bluetooth
        /// channel.
        /// </summary>
        public bool ConnectToBluetoothDevice(Bluetooth.BaseBluetoothDevice bluetoothDevice)
        {
            if (bluetoothDevice == null) throw new ArgumentNullException("bluetoothDeviceInfo");
            // RawDevice is required only when ConnectionType is empty. For example, ConnectionType
            // "" with RawDevice null throws, while a non-empty ConnectionType with RawDevice null
            // passes.
            if (String.IsNullOrEmpty(bluetoothDevice.ConnectionType) && bluetoothDevice.RawDevice == null) throw new ArgumentNullException("bluetoothDevice.RawDevice");
            if (String.IsNullOrEmpty(bluetoothDevice.DeviceName)) throw new ArgumentNullException("bluetoothDevice.DeviceName");

            // Argument checks come before the clear, so a rejected call leaves the previous
            // operation's messages in place.
            _LastOperationMessages.Clear();
            if (ActuatorConfigurationManager.Ph_Channel == Domain.Communication.ChannelType.Bluetooth)
            {
                try
                {
                    StarterMediator.Instance().CurrentActuator.ConnectionEvent += CurrentActuator_ConnectionEvent;
                    StarterMediator.Instance().CurrentActuator.DisconnectionEvent += CurrentActuator_DisconnectionEvent;
                    StarterMediator.Instance().CurrentActuator.SetupCompleteEvent += CurrentActuator_OnActuatorSetupCompleteEvent;
                    StarterMediator.Instance().CurrentActuator.AdsParsingEvent += CurrentActuator_AdsParsingEvent;
                    StarterMediator.Instance().CurrentActuator.LoadEnumerationsEvent += CurrentActuator_LoadEnumerationsEvent;
                    StarterMediator.Instance().CurrentActuator.LoadObjectListEvent += CurrentActuator_LoadObjectListEvent;
                    StarterMediator.Instance().CurrentActuator.LoadObjectNamesEvent += CurrentActuator_LoadObjectNamesEvent;

                    // The device's raw object, name, connection type and address are copied into
                    // the info the actuator connects with.
                    BluetoothDeviceInfo info = new BluetoothDeviceInfo(bluetoothDevice.RawDevice, bluetoothDevice.DeviceName, bluetoothDevice.ConnectionType, bluetoothDevice.BluetoothDeviceAddress);

                    StarterMediator.Instance().CurrentActuator.Connect(info);
                    return StarterMediator.Instance().CurrentActuator.OnLine;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    StarterMediator.Instance().CurrentActuator.AdsParsingEvent -= CurrentActuator_AdsParsingEvent;
                    StarterMediator.Instance().CurrentActuator.LoadEnumerationsEvent -= CurrentActuator_LoadEnumerationsEvent;
                    StarterMediator.Instance().CurrentActuator.LoadObjectListEvent -= CurrentActuator_LoadObjectListEvent;
                    StarterMediator.Instance().CurrentActuator.LoadObjectNamesEvent -= CurrentActuator_LoadObjectNamesEvent;

                    StarterMediator.Instance().CurrentActuator.ConnectionEvent -= CurrentActuator_ConnectionEvent;
                    StarterMediator.Instance().CurrentActuator.DisconnectionEvent -= CurrentActuator_DisconnectionEvent;
                    StarterMediator.Instance().CurrentActuator.SetupCompleteEvent -= CurrentActuator_OnActuatorSetupCompleteEvent;
                }
            }
            throw new ApplicationException("Communication channel not supported!");
        }

        /// <summary>
        /// Expects a current actuator to exist, unlike the null-checking OnLine property. The
        /// status change arrives later through the persistent StatusDisconnectedEvent handler.
        /// </summary>
        public void Disconnect()
        {
            if (StarterMediator.Instance().CurrentActuator.OnLine)
            {
                StarterMediator.Instance().CurrentActuator.Disconnect();
            }
        }

        /// <summary>
        /// Needs an online actuator; otherwise it throws before clearing messages. Returns true
        /// only if the login call, the online and logged-in checks and the structure refresh all
        /// succeed.
        /// </summary>
        public bool Login(string userId, string pwd, bool isSpecial)
        {
            if (!OnLine) throw new ArgumentException(Resource.ErrMustBeConnectToPerformLogin);
            _LastOperationMessages.Clear();
            try
            {
                // Attaches the same seven handlers as the connect methods, so setup-complete and
                // progress messages produced during login and structure loading are forwarded.
                StarterMediator.Instance().CurrentActuator.ConnectionEvent += CurrentActuator_ConnectionEvent;
                StarterMediator.Instance().CurrentActuator.DisconnectionEvent += CurrentActuator_DisconnectionEvent;
                StarterMediator.Instance().CurrentActuator.SetupCompleteEvent += CurrentActuator_OnActuatorSetupCompleteEvent;

                StarterMediator.Instance().CurrentActuator.AdsParsingEvent += CurrentActuator_AdsParsingEvent;
                StarterMediator.Instance().CurrentActuator.LoadEnumerationsEvent += CurrentActuator_LoadEnumerationsEvent;
                StarterMediator.Instance().CurrentActuator.LoadObjectListEvent += CurrentActuator_LoadObjectListEvent;
                StarterMediator.Instance().CurrentActuator.LoadObjectNamesEvent += CurrentActuator_LoadObjectNamesEvent;
                // Login reports no result itself, so success is judged afterwards from OnLine and
                // IsUserLoggedIn.
                StarterMediator.Instance().CurrentActuator.Login(userId, pwd, isSpecial);
                // The inner try reports failed checks and refresh errors as an actuator message,
                // while exceptions from the login call itself reach the outer catch and return
                // false silently.
                try
                {
                    if (!OnLine) throw new ArgumentException(Resource.ErrActuatorOffline);
                    if (!IsUserLoggedIn) throw new ArgumentException(Resource.ErrUserNotLoggedIn);

                    // Rebuilds the actuator structure only after the login is confirmed.
                    StarterMediator.Instance().UpdateActuatorStructure();

                }
                catch (Exception e)
                {
                    RaiseActuatorMessageEvent(new ActuatorMessageDTO { Message = e.Message });
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                StarterMediator.Instance().CurrentActuator.AdsParsingEvent -= CurrentActuator_AdsParsingEvent;
                StarterMediator.Instance().CurrentActuator.LoadEnumerationsEvent -= CurrentActuator_LoadEnumerationsEvent;
                StarterMediator.Instance().CurrentActuator.LoadObjectListEvent -= CurrentActuator_LoadObjectListEvent;
                StarterMediator.Instance().CurrentActuator.LoadObjectNamesEvent -= CurrentActuator_LoadObjectNamesEvent;

                StarterMediator.Instance().CurrentActuator.ConnectionEvent -= CurrentActuator_ConnectionEvent;
                StarterMediator.Instance().CurrentActuator.DisconnectionEvent -= CurrentActuator_DisconnectionEvent;
                StarterMediator.Instance().CurrentActuator.SetupCompleteEvent -= CurrentActuator_OnActuatorSetupCompleteEvent;
            }

            // Reached only when the inner try finished without an exception.
            return true;
        }

        /// <summary>
        /// Delegates the check to the security manager; nothing here tests whether the actuator is
        /// online first.
        /// </summary>
        public bool VerifyOnlinePassword(string userId, string pwd, bool isSpecial)
        {
            return  StarterMediator.Instance().CurrentActuator.SecurityManager.CanAccessOnline(userId, pwd, isSpecial);
        }

        /// <summary>
        /// Returns null rather than an empty list when there is no current actuator, so callers
        /// must handle null.
        /// </summary>
        public IList<UserInfoDTO> GetUsersList()
        {
            if (StarterMediator.Instance().CurrentActuator == null) return null;
            return MediatorDomainParser.ParseUserInfo(StarterMediator.Instance().CurrentActuator.SecurityManager.GetUserList());
        }

        public IList<UserInfoDTO> GetSpecialUsersList()
        {
            if (StarterMediator.Instance().CurrentActuator == null) return null;
            return MediatorDomainParser.ParseUserInfo(StarterMediator.Instance().CurrentActuator.SecurityManager.GetSpecialUserList());

        }

        public IList<UserInfoDTO> GetSpecialUsersRWList()
        {
            if (StarterMediator.Instance().CurrentActuator == null) return null;
            return MediatorDomainParser.ParseUserInfo(StarterMediator.Instance().CurrentActuator.SecurityManager.GetSpecialUserRWList());
        }

        /// <summary>
        /// Requires a logged-in user on the current actuator. It then replaces the actuator through
        /// StarterMediator, which re-wires the persistent handlers through the created and disposed
        /// events, and loads the given ADS lines offline.
        /// </summary>
        public bool ReConnectOffLine(String[] adsFileLines, IList<RawObjectDTO> objList)
        {
            if (!IsUserLoggedIn) throw new ArgumentException(Resource.ErrUserNotLoggedIn);
            StarterMediator.Instance().ExitActuator();
            StarterMediator.Instance().EnterActuator();
            // The password is read after EnterActuator, so it comes from whatever
            // Actuator.CurrentActuator holds at that point.
            return ConnectOffLine(adsFileLines, Domain.Actuator.Actuator.CurrentActuator.SecurityManager.OfflinePassword, objList);
        }

        /// <summary>
        /// Attaches only the parsing, loading and connection handlers, with no disconnection or
        /// setup-complete handlers. Returns true whenever no exception escapes, without checking
        /// OnLine.
        /// </summary>
        public bool ConnectOffLine(String[] adsFileLines, String pwd, IList<RawObjectDTO> objList)
        {
            _LastOperationMessages.Clear();
            try
            {
                StarterMediator.Instance().CurrentActuator.AdsParsingEvent += CurrentActuator_AdsParsingEvent;
                StarterMediator.Instance().CurrentActuator.LoadEnumerationsEvent += CurrentActuator_LoadEnumerationsEvent;
                StarterMediator.Instance().CurrentActuator.LoadObjectListEvent += CurrentActuator_LoadObjectListEvent;
                StarterMediator.Instance().CurrentActuator.LoadObjectNamesEvent += CurrentActuator_LoadObjectNamesEvent;
                StarterMediator.Instance().CurrentActuator.ConnectionEvent += CurrentActuator_ConnectionEvent;

                ConnectOffline(adsFileLines, pwd, objList);
            }
            catch
            {
                return false;
            }
            finally
            {
                StarterMediator.Instance().CurrentActuator.ConnectionEvent -= CurrentActuator_ConnectionEvent;
                StarterMediator.Instance().CurrentActuator.AdsParsingEvent -= CurrentActuator_AdsParsingEvent;
                StarterMediator.Instance().CurrentActuator.LoadEnumerationsEvent -= CurrentActuator_LoadEnumerationsEvent;
                StarterMediator.Instance().CurrentActuator.LoadObjectListEvent -= CurrentActuator_LoadObjectListEvent;
                StarterMediator.Instance().CurrentActuator.LoadObjectNamesEvent -= CurrentActuator_LoadObjectNamesEvent;
            }
            return true;
        }

        /// <summary>
        /// Both lists must be non-null. The actuator receives only the object IDs, each converted
        /// to Int16.
        /// </summary>
        private void ConnectOffline(String[] adsFileLines, String pwd, IList<RawObjectDTO> objList)
        {
            if (adsFileLines == null) throw new ArgumentNullException("adsFileLines");
            if (objList == null) throw new ArgumentNullException("objList");
            // Select is deferred, so each ID is converted only when the actuator enumerates the
            // sequence. An ID such as 40000 then throws OverflowException at that point, and
            // ConnectOffLine turns it into false when it happens during the call.
            IEnumerable<Int16> idList = objList.Select(o => Convert.ToInt16(o.ID));
            StarterMediator.Instance().CurrentActuator.ConnectOffline(adsFileLines, pwd, idList);
            try
            {
                // A refresh failure is reported as a message and rethrown, so ConnectOffLine
                // returns false.
                StarterMediator.Instance().UpdateActuatorStructure();
            }
            catch (Exception e)
            {
                RaiseActuatorMessageEvent(new ActuatorMessageDTO { Message = e.Message });
                throw;
            }
        }

        /// <summary>
        /// Checks only the offline password against the current actuator's security manager.
        /// </summary>
        public bool VerifyOfflinePassword(String pwd)
        {
            return StarterMediator.Instance().CurrentActuator.SecurityManager.CanAccessOffline(pwd);
        }
        
        #endregion
        #region Properties
        /// <summary>
        /// Backing list for the message log; it is cleared at the start of each operation and
        /// filled by RaiseActuatorMessageEvent.
        /// </summary>
        private List<ActuatorMessageDTO> _LastOperationMessages { get; set; }
        /// <summary>
        /// Exposes the same list, not a copy, so its contents change when the next operation clears
        /// and refills it.
        /// </summary>
        public IEnumerable<ActuatorMessageDTO> LastOperationMessages { get { return _LastOperationMessages; } }
        /// <summary>
        /// These flags read false, rather than throwing, when there is no current actuator.
        /// </summary>
        public Boolean OnLine { get { return StarterMediator.Instance().CurrentActuator != null && StarterMediator.Instance().CurrentActuator.OnLine; } }
        public Boolean IsUserLoggedIn { get { return StarterMediator.Instance().CurrentActuator != null && StarterMediator.Instance().CurrentActuator.IsUserLoggedIn; } }
        public Boolean CanUserChangeControlMode { get { return StarterMediator.Instance().CurrentActuator != null && StarterMediator.Instance().CurrentActuator.CanUserChangeControlMode; } }
        public Boolean CanActuatorRefreshStructure { get { return StarterMediator.Instance().CurrentActuator != null && StarterMediator.Instance().CurrentActuator.CanRefreshStructure; } }

        /// <summary>
        /// Converts the configured domain channel into the data-access enum through
        /// MediatorDomainParser.
        /// </summary>
        public DataAccess.Enum.ChannelType CurrentChannelType { get { return MediatorDomainParser.ParseActuatorChannelType(ActuatorConfigurationManager.Ph_Channel); } }
        /// <summary>
        /// Display name used in the connected status text; any channel other than the three listed
        /// gives an empty string.
        /// </summary>
        public String CurrentChannelName
        {
            get
            {
                switch (ActuatorConfigurationManager.Ph_Channel)
                {
                    case (Domain.Communication.ChannelType.SerialPort232):
                        return "RS232";
                    case (Domain.Communication.ChannelType.SerialPort485):
                        return "RS485";
                    case (Domain.Communication.ChannelType.Bluetooth):
                        return "Bluetooth";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Read straight from the current actuator with no null check.
        /// </summary>
        public String CurrentChannelSpeed
        {
            get { return StarterMediator.Instance().CurrentActuator.BaudRate; }
        }

        /// <summary>
        /// Set only by the persistent connected and disconnected handlers, so it stays null until
        /// the first status change.
        /// </summary>
        public String ConnectionStatus { get; private set; }

        public String SerialNumber { get { return StarterMediator.Instance().CurrentActuator.SerialNumber; } }


        #endregion
        #region Private Method
        /// <summary>
        /// This handler and the disconnection, loading and parsing handlers below forward the
        /// actuator's message text unchanged as an ActuatorMessageDTO.
        /// </summary>
        private void CurrentActuator_ConnectionEvent(ActuatorEventArg e, Domain.Actuator.Actuator sender)
        {
            RaiseActuatorMessageEvent(new ActuatorMessageDTO { Message = e.Message });
        }

        private void CurrentActuator_DisconnectionEvent(ActuatorEventArg e, Domain.Actuator.Actuator sender)
        {
            RaiseActuatorMessageEvent(new ActuatorMessageDTO { Message = e.Message });
        }


        /// <summary>
        /// Formats the connected resource text with the baud rate as argument 0 and the channel
        /// name, such as "RS485", as argument 1, then passes it on with the serial number.
        /// </summary>
        private void CurrentActuator_ConnectedEvent()
        {
            ConnectionStatus = String.Format(Resource.MsgConnectedAt, CurrentChannelSpeed, CurrentChannelName);
            RaiseConnectedEvent(StarterMediator.Instance().CurrentActuator.SerialNumber, ConnectionStatus);
        }

        /// <summary>
        /// Stores the disconnected resource text so ConnectionStatus reflects the latest state
        /// before listeners are told.
        /// </summary>
        private void CurrentActuator_DisconnectedEvent()
        {
            ConnectionStatus = String.Format(Resource.MsgDisconnected);
            RaiseDisconnectedEvent(ConnectionStatus);
        }

        private void CurrentActuator_OnActuatorSetupCompleteEvent()
        {
            RaiseActuatorSetupCompleteEvent();
        }

        private void CurrentActuator_LoadObjectNamesEvent(ActuatorEventArg e, Domain.Actuator.Actuator sender)
        {
            RaiseActuatorMessageEvent(new ActuatorMessageDTO { Message = e.Message });
        }

        private void CurrentActuator_LoadObjectListEvent(ActuatorEventArg e, Domain.Actuator.Actuator sender)
        {
            RaiseActuatorMessageEvent(new ActuatorMessageDTO { Message = e.Message });
        }

        private void CurrentActuator_LoadEnumerationsEvent(ActuatorEventArg e, Domain.Actuator.Actuator sender)
        {
            RaiseActuatorMessageEvent(new ActuatorMessageDTO { Message = e.Message });
        }

        private void CurrentActuator_AdsParsingEvent(ActuatorEventArg e, Domain.Actuator.Actuator sender)
        {
            RaiseActuatorMessageEvent(new ActuatorMessageDTO { Message = e.Message });

        }
        /// <summary>
        /// Object events reduce the domain object to a DTO holding its ID and ShortName.
        /// </summary>
        private void CurrentActuator_ObjectWrittenEvent(IComplexObject e, Domain.Actuator.Actuator sender)
        {
            RaiseActuatorObjectWritingEvent(new ActuatorObjectDTO { ID = e.ID, Name = e.ShortName });
        }
        private void CurrentActuator_ObjectReadEvent(IComplexObject e, Domain.Actuator.Actuator sender)
        {
            RaiseActuatorObjectReadingEvent(new ActuatorObjectDTO { ID = e.ID, Name = e.ShortName });
        }
        #endregion

        #region Event Methods
        /// <summary>
        /// Each Raise method checks for subscribers first, because invoking an event that has no
        /// handlers would throw a NullReferenceException.
        /// </summary>
        protected void RaiseConnectedEvent(String serialNumber, String connectionStatus)
        {
            if (ActuatorConnectedEvent != null)
            {
                ActuatorConnectedEvent(serialNumber, connectionStatus);
            }
        }

        protected void RaiseDisconnectedEvent(String connectionStatus)
        {
            if (ActuatorDisconnectedEvent != null)
            {
                ActuatorDisconnectedEvent(connectionStatus);
            }
        }

        private void RaiseActuatorSetupCompleteEvent()
        {
            if (ActuatorSetupCompleteEvent != null)
            {
                ActuatorSetupCompleteEvent();
            }
        }

        /// <summary>
        /// The message is stored in the log only when at least one listener exists; with no
        /// subscribers the message is dropped and LastOperationMessages stays empty.
        /// </summary>
        protected void RaiseActuatorMessageEvent(ActuatorMessageDTO message)
        {
            if (ActuatorMessageEvent != null)
            {
                _LastOperationMessages.Add(message);
                ActuatorMessageEvent(message);
            }
        }

        /// <summary>
        /// Passes the read notification to subscribers, if there are any.
        /// </summary>
        protected void RaiseActuatorObjectReadingEvent(ActuatorObjectDTO obj)
        {
            if (ActuatorObjectReadingEvent != null)
            {
                ActuatorObjectReadingEvent(obj);
            }
        }

        /// <summary>
        /// Passes the write notification to subscribers, if there are any.
        /// </summary>
        protected void RaiseActuatorObjectWritingEvent(ActuatorObjectDTO obj)
        {
            if (ActuatorObjectWritingEvent != null)
            {
                ActuatorObjectWritingEvent(obj);
            }
        }
        #endregion
    }
}

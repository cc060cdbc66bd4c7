/*
 * Holds the session state for one actuator in a lazily created single instance: the current
 * actuator, the registered user and the parsed object structure. Construction maps the configured
 * language onto both the domain and MVC language managers. EnterActuator creates a SEHA actuator,
 * replacing any previous one and raising ActuatorCreatedEvent, while ExitActuator clears the user,
 * tears the actuator down and raises LogoutDoneEvent. Most other members read CurrentActuator, so
 * they need EnterActuator to have run, and GetObjectInfo needs UpdateActuatorStructure to have
 * filled the structure first.
 */
using System;
using System.Linq;
using System.Text;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Models;
using System.IO;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess;
using Belreto.Lantavo.SEHAManager.Mediators.Bluetooth;

using DomainLanguageManager=Belreto.Lantavo.SEHAManager.Domain.Language.LanguageManager;
using MVCLanguageManager=Belreto.Lantavo.SEHAManager.MVC.Language.LanguageManager;

namespace Belreto.Lantavo.SEHAManager.Mediators
{
    public class StarterMediator  
    {
        #region singleton  

        /// <summary>
        /// Marked volatile so a thread that sees a non-null value outside the lock also sees a
        /// fully constructed object.
        /// </summary>
        private static volatile StarterMediator instance;
        
        /// <summary>
        /// Used only to serialise the first creation in Instance.
        /// </summary>
        private static object syncRoot = new Object();
        
        /// <summary>
        /// Language setup runs once, on the first Instance call; if the configured language is
        /// unsupported the constructor throws, instance stays null and the next call tries again.
        /// </summary>
        private StarterMediator()
        {
            InitLanguageSystem();
        }

        public static StarterMediator Instance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null) //double check per evitare problemi di sincronizzazione tra threads
                    {
                        instance = new StarterMediator();
                    }
                }
            }   
            return instance;
        }

        #endregion/singleton

        #region properties

        /// <summary>
        /// Null until EnterActuator and again after DisposeCurrentActuator; members that
        /// dereference it assume an actuator exists.
        /// </summary>
        internal Domain.Actuator.Actuator CurrentActuator
        {
            get;
            private set;
        }

        /// <summary>
        /// Set from outside; nothing in this class reads it.
        /// </summary>
        public Boolean ConfigurationImported
        {
            get;
            set;
        }

        /// <summary>
        /// EnterActuator refuses to run while this is non-null.
        /// </summary>
        public UserInfoDTO CurrentUser
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled only by UpdateActuatorStructure and searched by GetObjectInfo.
        /// </summary>
        public StructureInfoDTO CurrentActuatorStructure
        {
            get;
            private set;
        }

        public string CurrentActuatorSerial
        {
            get
            {
                return CurrentActuator.SerialNumber;
            }
        }

        /// <summary>
        /// Reads the configuration on every call, so it can differ from the language applied when
        /// the instance was built.
        /// </summary>
        public string CurrentLanguage
        {
            get {
                return ActuatorConfigurationManager.Lang;
                }
        }

        public string SoftwareRevision
        {
            get
            { 
                StringBuilder ret = new StringBuilder();
                ret.Append(string.Format("{0:00}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major));
                ret.Append(".");
                ret.Append(string.Format("{0:00}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor));
                ret.Append(".");
                ret.Append(string.Format("{0:00}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build));
                ret.Append(".");
                ret.Append(string.Format("{0:00}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Revision));
                return ret.ToString();
            }
        }

        /// <summary>
        /// True only when an actuator exists, its control mode has a value and
        /// ControlModeIsLikeVIEW rejects that mode.
        /// </summary>
        public Boolean IsSettingModeActive
        {
            get
            {
                return CurrentActuator != null && CurrentActuator.ActualControlMode != null && !Domain.Actuator.Actuator.ControlModeIsLikeVIEW((CurrentActuator.ActualControlMode.Value));
            }
        }



        #endregion/properties
  
        #region public methods
        /// <summary>
        /// Throws ApplicationException while a user is registered, so the previous session must be
        /// cleared first; otherwise it returns true.
        /// </summary>
        public Boolean EnterActuator()
        {
            if (CurrentUser != null)
            {
                throw new System.ApplicationException("There is a user already connected!");
            }

            InitializeActuator(Domain.Actuator.Models.ActuatorModel.SEHA);

            return true; 
        }


        public void RegisterUserLoggedIn(UserInfoDTO dto)
        {
            CurrentUser = dto;
        }

        public void ClearUserLoggedIn()
        {
            CurrentUser = null;
        }


        /// <summary>
        /// The user is cleared before the actuator is disposed, so BeforeActuatorDisposedEvent
        /// handlers already see CurrentUser as null, and LogoutDoneEvent fires last, after
        /// CurrentActuator is null.
        /// </summary>
        public Boolean ExitActuator()
        {
            ClearUserLoggedIn();
            DisposeCurrentActuator();
            RaiseLogoutDoneEvent();
            return true;
        }
        #endregion/public methods

        #region events
        public delegate void ActuatorCreatedEventHandler();
        public event ActuatorCreatedEventHandler ActuatorCreatedEvent;
        public delegate void BeforeActuatorDisposedEventHandler();
        public event BeforeActuatorDisposedEventHandler BeforeActuatorDisposedEvent;
        public delegate void LogoutDoneEventHandler();
        public event LogoutDoneEventHandler LogoutDoneEvent;

        /// <summary>
        /// The null check skips raising the event when nobody has subscribed.
        /// </summary>
        protected void  RaiseActuatorCreatedEvent()
        {
 	        if(ActuatorCreatedEvent!=null)
            {
                ActuatorCreatedEvent (); 
            }
        }

        protected void RaiseBeforeActuatorDisposedEvent()
        {
            if (BeforeActuatorDisposedEvent != null)
            {
                BeforeActuatorDisposedEvent();
            }
        }

        protected void RaiseLogoutDoneEvent()
        {
 	        if(LogoutDoneEvent!=null)
            {
                LogoutDoneEvent (); 
            }
        }
        #endregion/events

        #region private methods
        /// <summary>
        /// Both language managers are set together so domain and MVC texts match; only the exact
        /// codes "en" and "it" are accepted.
        /// </summary>
        private void InitLanguageSystem()
        {

            switch (ActuatorConfigurationManager.Lang)
            {
                case "en":
                    DomainLanguageManager.LanguageID = DomainLanguageManager.Language.English;
                    MVCLanguageManager.LanguageID = MVCLanguageManager.Language.English;
                break;
                case "it":
                    DomainLanguageManager.LanguageID = DomainLanguageManager.Language.Italian;
                    MVCLanguageManager.LanguageID = MVCLanguageManager.Language.Italian;
                    break;
                default:
                    throw new System.ArgumentException("Language " + ActuatorConfigurationManager.Lang + " not supported!");
            }
        }
        #endregion/private methods


        private void InitializeActuator(ActuatorModel actuator)
        {
            // Only the SEHA model is handled; any other model throws ArgumentException.
            if (actuator == ActuatorModel.SEHA)
            {
                // Disposing first makes the old actuator's BeforeActuatorDisposedEvent fire before
                // the new actuator exists and ActuatorCreatedEvent is raised.
                DisposeCurrentActuator(); 

                CurrentActuator = Domain.Actuator.SEHActuator.Create();

                RaiseActuatorCreatedEvent();

            }
            else
                throw new System.ArgumentException("Actuator not supported"); 
        }

        
        public void DisposeCurrentActuator()  
        {            
            // The Bluetooth search is stopped even when no actuator exists.
            BluetoothManagerFactory.Current.StopSearch();
	        if (CurrentActuator != null )
            {
                // The link is disconnected before handlers are told and before the actuator is
                // disposed and cleared.
                CommunicationMediator.Instance().Disconnect();
                
                RaiseBeforeActuatorDisposedEvent();

                CurrentActuator.Dispose();
                CurrentActuator = null;
            }
        }

        public void DisposeCommunicationSystem()  
        {
            // Only the Bluetooth manager is disposed; the current actuator is left as it is.
            BluetoothManagerFactory.Current.Dispose();
        }
        
        public void UpdateActuatorStructure()
        {            
            // Replaces the structure with a freshly parsed copy of the resolver's current
            // structure.
            CurrentActuatorStructure = MediatorDomainParser.ParseStructureInfo(CurrentActuator.ObjectInfoResolver.CurrentStructure);
        }

        public ObjectInfoDTO GetObjectInfo(string idObject)
        {
            Int16 id = 0;

            // Text that is not an Int16, such as "abc" or "40000", returns null; "12" returns the
            // first object with ID 12, or null if there is none.
            if (Int16.TryParse(idObject, out id))
            {
                return CurrentActuatorStructure.Objects.Where(o => o.ID == id).FirstOrDefault();
            }
            

            return null;
        }

        public string CalculateInitialExportationFileName()
        {
            StringBuilder ret = new StringBuilder();

            //yyyymmddhhmmss   20171231235959
            DateTime n=DateTime.Now;
            // With serial "A1" at 2017-12-31 23:59:59 local time and the mediator offline, the
            // result is "A1_20171231235959_OFFLINE".
            ret.Append(CurrentActuator.SerialNumber);
            ret.Append("_");
            ret.Append(n.ToString("yyyyMMddHHmmss"));
            ret.Append("_");
            if(CommunicationMediator.Instance().OnLine)
            {
                //{ModuleID}_{yyyymmddhhmmss}_{Login-Utente}.xml
                ret.Append(CurrentUser.UserName);
            }
            else
            {
                ret.Append("OFFLINE");
            }
            
            //pulizia da caratteri speciali
            return CleanFileName(ret.ToString());

        }

        private static string CleanFileName(string fileName)
        {
            // Removes every character the platform forbids in file names, so "a/b" becomes "ab".
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
        }



        public void TemporaryGrantReadPermissionOnEverything()
        {
            // Each grant here has a matching revoke below; this class does not pair them itself.
            CurrentActuator.SecurityManager.TemporaryGrantReadPermissionOnEverything();
        }

        public void RevokeTemporaryReadPermissionOnEverything()
        {
            CurrentActuator.SecurityManager.RevokeTemporaryReadPermissionOnEverything();
        }

        public void TemporaryGrantWritePermissionOnEverything()
        {
            CurrentActuator.SecurityManager.TemporaryGrantWritePermissionOnEverything();
        }

        public void RevokeTemporaryWritePermissionOnEverything()
        {
            CurrentActuator.SecurityManager.RevokeTemporaryWritePermissionOnEverything();
        }




        public static string GetLocalCurrentXMLDateTime()
        {
            // Local time with no offset; the escaped colons are literal, giving for example
            // "2017-12-31T23:59:59".
            return DateTime.Now.ToString("yyyy-MM-ddTHH\\:mm\\:ss");
        }





    }




}

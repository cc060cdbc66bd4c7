using System;
using System.Collections.Generic;
using System.Linq;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain;
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess;

namespace Belreto.Lantavo.SEHAManager.Mediators
{
    /// <summary>
    /// This Mediator is a singleton. Call the Create method to obtain a reference to the only
    /// instance of this Mediator
    /// </summary>
    public class ConfigurationMediator
    {
        #region Singleton Implementation
        /// <summary>
        /// this object's is volatile.
        /// </summary>
        private static volatile ConfigurationMediator instance = null;

        /// <summary>
        /// Standard Singleton implementation.
        /// This constructor is private to avoid uncontrolled instantiation
        /// </summary>
        private ConfigurationMediator()
        {
            //Availables Channels Management - Serial 232, Serial 485 and Bluetooth
            this.AvailableChannels = new List<ActuatorChannelDTO>();
            // The list order fixes the order in which the channels are offered; LoadConfiguration
            // copies it into every configuration DTO.
            this.AvailableChannels.Add(new ActuatorChannelDTO() { ChannelType = DataAccess.Enum.ChannelType.SerialPort232, DisplayName = Properties.Resource.lblChannelSerial232 });
            this.AvailableChannels.Add(new ActuatorChannelDTO() { ChannelType = DataAccess.Enum.ChannelType.SerialPort485, DisplayName = Properties.Resource.lblChannelSerial485 });
            this.AvailableChannels.Add(new ActuatorChannelDTO() { ChannelType = DataAccess.Enum.ChannelType.Bluetooth, DisplayName = Properties.Resource.lblChannelBluetooth });
        }

        /// <summary>
        /// Creates the only instance of the Mediator if necessary 
        /// </summary>
        /// <returns>A reference to the mediator</returns>
        public static ConfigurationMediator Create()
        {
            //Thread safety: using a syncRoot object to ensure multiple threads can't create
            //more than one instance
            if (instance == null)
                lock (syncRoot)
                    //retest null because multiple threads may have entered into the lock
                    if (instance == null)
                        instance = new ConfigurationMediator();
            // Reads after the first creation skip the lock; the volatile field makes the fully
            // constructed instance visible to other threads.
            return instance;
        }

        /// <summary>
        /// lock shared object
        /// </summary>
        private static object syncRoot = new object();
        #endregion

        #region Communication mediation methods and properties
        /// <summary>
        /// Available Communication Channels for actuator connection
        /// </summary>
        public List<ActuatorChannelDTO> AvailableChannels { get; set; }

        /// <summary>
        /// Available languages for the program & actuator
        /// </summary>
        public DataAccess.Enum.Localization Localization
        {
            get
            {
                // Only the codes "en" and "it" are mapped; any other stored language makes this
                // getter throw instead of falling back to a default.
                switch (ActuatorConfigurationManager.Lang)
                {
                    case "en":
                        return DataAccess.Enum.Localization.English;
                    case "it":
                        return DataAccess.Enum.Localization.Italian;
                    default:
                        throw new ArgumentException("Localization not supported!");
                }
            }
        }

        /// <summary>
        /// Loads the Actuator Configuration 
        /// </summary>
        /// <returns>The configuration DTO</returns>
        public ActuatorConfigurationDTO LoadConfiguration()
        {
            ActuatorConfigurationDTO configuration = new ActuatorConfigurationDTO();

            configuration.Baud_Rate_232 = ActuatorConfigurationManager.Baud_Rate_232;
            configuration.Baud_Rate_485 = ActuatorConfigurationManager.Baud_Rate_485;
            configuration.Bt_Conn_Setup_Time = ActuatorConfigurationManager.Bt_Conn_Setup_Time;
            configuration.Com_DataBits = ActuatorConfigurationManager.Com_DataBits;
            configuration.Com_Parity = ActuatorConfigurationManager.Com_Parity;
            configuration.Com_Port = ActuatorConfigurationManager.Com_Port;
            configuration.Com_StopBits = ActuatorConfigurationManager.Com_StopBits;
            configuration.Lang = ActuatorConfigurationManager.Lang;
            // The stored channel code is parsed and matched against the fixed list, so the DTO
            // refers to one of the shared list entries; if nothing matches, Channel is null.
            configuration.Channel = this.AvailableChannels.Where<ActuatorChannelDTO>(c => c.ChannelType == MediatorDomainParser.ParseActuatorChannelType(ActuatorConfigurationManager.Ph_Channel)).FirstOrDefault();
            configuration.Read_NoFixedLenghtObject_Timeout = ActuatorConfigurationManager.Read_NoFixedLenghtObject_Timeout;
            configuration.Channels = new List<ActuatorChannelDTO>();
            configuration.Channel_Timeout = ActuatorConfigurationManager.Channel_Timeout;

            // The DTO gets a new list holding the same channel objects, so adding or removing
            // entries there leaves AvailableChannels untouched, but changing an entry changes the
            // shared one.
            this.AvailableChannels.ForEach((ac) => { configuration.Channels.Add(ac); });

            return configuration;
        }

        /// <summary>
        /// Save the configuration
        /// </summary>
        /// <param name="configurationDTO">DTO Configuration</param>
        public void SaveConfiguration(ActuatorConfigurationDTO configurationDTO)
        {
            ActuatorConfigurationManager.Baud_Rate_232 = configurationDTO.Baud_Rate_232;
            ActuatorConfigurationManager.Baud_Rate_485 = configurationDTO.Baud_Rate_485;
            ActuatorConfigurationManager.Bt_Conn_Setup_Time = configurationDTO.Bt_Conn_Setup_Time;
            ActuatorConfigurationManager.Com_DataBits = configurationDTO.Com_DataBits;
            ActuatorConfigurationManager.Com_Parity = configurationDTO.Com_Parity;
            ActuatorConfigurationManager.Com_Port = configurationDTO.Com_Port;
            ActuatorConfigurationManager.Com_StopBits = configurationDTO.Com_StopBits;
            ActuatorConfigurationManager.Lang = configurationDTO.Lang;
            // Channel must not be null here or this throws before anything is persisted; the
            // stored value is the enum's integer.
            ActuatorConfigurationManager.Ph_Layer = (int)configurationDTO.Channel.ChannelType;
            ActuatorConfigurationManager.Read_NoFixedLenghtObject_Timeout = configurationDTO.Read_NoFixedLenghtObject_Timeout;
            ActuatorConfigurationManager.Channel_Timeout = configurationDTO.Channel_Timeout;
            // The fields above only change the manager's values; this call is what persists them.
            ActuatorConfigurationManager.SaveConfiguration();
        }

        /// <summary>
        /// Restore Default Settings
        /// </summary>
        public void RestoreDefaultSettings()
        {
            ActuatorConfigurationManager.RestoreDefaultSettings();
        }

        /// <summary>
        /// Change offline password
        /// </summary>
        /// <param name="newPwd">New offline password</param>
        public void ChangeOfflinePassword(string newPwd)
        {
            ActuatorConfigurationManager.ChangeOfflinePassword(newPwd);
        }

        #endregion
    }
}

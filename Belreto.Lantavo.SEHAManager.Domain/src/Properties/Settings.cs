namespace Belreto.Lantavo.SEHAManager.Domain.Properties
{
    /// <summary>
    /// User settings of the domain (communication, language, Bluetooth framework, offline passwords).
    /// The defaults below are used when the program's .exe.config has no value; Save writes the
    /// user's values to the user configuration.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance serves the whole program, wrapped by
        /// ApplicationSettingsBase.Synchronized so that concurrent access goes through a
        /// synchronized wrapper. Changes stay in memory until Save is called.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// User scope makes each value writable at run time and saved per user. The indexer key
        /// must match the property name; renaming either means a value saved under the old name is
        /// no longer read, and the default applies instead.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int Ph_Layer
        {
            get
            {
                // Unboxing requires the stored object to be exactly an int. The settings provider
                // converts the configuration text to the property's type before this cast.
                return ((int)(this["Ph_Layer"]));
            }
            set
            {
                this["Ph_Layer"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int Com_Port
        {
            get
            {
                return ((int)(this["Com_Port"]));
            }
            set
            {
                this["Com_Port"] = value;
            }
        }

        /// <summary>
        /// The two baud rates are stored apart, so changing one leaves the other alone. Both start
        /// at 9600.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9600")]
        public int Baud_Rate_232
        {
            get
            {
                return ((int)(this["Baud_Rate_232"]));
            }
            set
            {
                this["Baud_Rate_232"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9600")]
        public int Baud_Rate_485
        {
            get
            {
                return ((int)(this["Baud_Rate_485"]));
            }
            set
            {
                this["Baud_Rate_485"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int Read_Timeout
        {
            get
            {
                return ((int)(this["Read_Timeout"]));
            }
            set
            {
                this["Read_Timeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int Read_ADS_WaitingTime
        {
            get
            {
                return ((int)(this["Read_ADS_WaitingTime"]));
            }
            set
            {
                this["Read_ADS_WaitingTime"] = value;
            }
        }

        /// <summary>
        /// The key is stored with this exact spelling. Changing it in both places drops any value
        /// already saved under the current name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int Read_NoFixedLenghtObject_Timeout
        {
            get
            {
                return ((int)(this["Read_NoFixedLenghtObject_Timeout"]));
            }
            set
            {
                this["Read_NoFixedLenghtObject_Timeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int Write_Timeout
        {
            get
            {
                return ((int)(this["Write_Timeout"]));
            }
            set
            {
                this["Write_Timeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int Flush_Timeout
        {
            get
            {
                return ((int)(this["Flush_Timeout"]));
            }
            set
            {
                this["Flush_Timeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Com_Parity
        {
            get
            {
                return ((int)(this["Com_Parity"]));
            }
            set
            {
                this["Com_Parity"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int Com_DataBits
        {
            get
            {
                return ((int)(this["Com_DataBits"]));
            }
            set
            {
                this["Com_DataBits"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int Com_StopBits
        {
            get
            {
                return ((int)(this["Com_StopBits"]));
            }
            set
            {
                this["Com_StopBits"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int Bt_Conn_Setup_Time
        {
            get
            {
                return ((int)(this["Bt_Conn_Setup_Time"]));
            }
            set
            {
                this["Bt_Conn_Setup_Time"] = value;
            }
        }

        /// <summary>
        /// "en" is used whenever no language has been saved for the user.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en")]
        public string Lang
        {
            get
            {
                return ((string)(this["Lang"]));
            }
            set
            {
                this["Lang"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int ChannelTimer_Timeout
        {
            get
            {
                return ((int)(this["ChannelTimer_Timeout"]));
            }
            set
            {
                this["ChannelTimer_Timeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public int Channel_Timeout
        {
            get
            {
                return ((int)(this["Channel_Timeout"]));
            }
            set
            {
                this["Channel_Timeout"] = value;
            }
        }

        /// <summary>
        /// Unsigned, unlike most settings here, so a negative value cannot be stored and the setter
        /// takes uint rather than int.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public uint BtWclReadTimeout
        {
            get
            {
                return ((uint)(this["BtWclReadTimeout"]));
            }
            set
            {
                this["BtWclReadTimeout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int BtWclConnWaitAttempt
        {
            get
            {
                return ((int)(this["BtWclConnWaitAttempt"]));
            }
            set
            {
                this["BtWclConnWaitAttempt"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public int BtWclConnWaitSleepTime
        {
            get
            {
                return ((int)(this["BtWclConnWaitSleepTime"]));
            }
            set
            {
                this["BtWclConnWaitSleepTime"] = value;
            }
        }

        /// <summary>
        /// Unlike the other timing settings, this one is held as text with an empty default, so any
        /// reader must cope with an empty string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BtWclMonitoringDuration
        {
            get
            {
                return ((string)(this["BtWclMonitoringDuration"]));
            }
            set
            {
                this["BtWclMonitoringDuration"] = value;
            }
        }

        /// <summary>
        /// The range is 0..65535 here, while the next setting is a short with range -32768..32767.
        /// Moving a value between the two needs a cast and can fail to fit.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public ushort BtWclDevnameWaitAttempt
        {
            get
            {
                return ((ushort)(this["BtWclDevnameWaitAttempt"]));
            }
            set
            {
                this["BtWclDevnameWaitAttempt"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public short BtWclDevnameWaitSleeptime
        {
            get
            {
                return ((short)(this["BtWclDevnameWaitSleeptime"]));
            }
            set
            {
                this["BtWclDevnameWaitSleeptime"] = value;
            }
        }

        /// <summary>
        /// Held as free text rather than an enum, so any string is stored as given and an
        /// unrecognised value is not rejected here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FRANSON")]
        public string BtFramework
        {
            get
            {
                return ((string)(this["BtFramework"]));
            }
            set
            {
                this["BtFramework"] = value;
            }
        }

        /// <summary>
        /// The default is empty, so until a value is saved this reads as "" rather than null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Offline
        {
            get
            {
                return ((string)(this["Offline"]));
            }
            set
            {
                this["Offline"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OfflineVelledex
        {
            get
            {
                return ((string)(this["OfflineVelledex"]));
            }
            set
            {
                this["OfflineVelledex"] = value;
            }
        }
    }
}

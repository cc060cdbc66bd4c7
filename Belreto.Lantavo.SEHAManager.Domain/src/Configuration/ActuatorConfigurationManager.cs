/*
 * Holds the program's communication, Bluetooth and language settings in static properties. It
 * copies them from Properties.Settings.Default, plus a "company" key from the application's
 * appSettings, and writes them back on demand. The static constructor loads the values once, on
 * first use. Callers then read or change the properties, and nothing reaches the settings store
 * until SaveConfiguration runs. RestoreDefaultSettings resets the store and reloads the
 * properties, while ChangeOfflinePassword writes an encoded password straight to the store.
 */
using System.Linq;

using System.Configuration;
using Belreto.Framework.Cryptography;
using Belreto.Lantavo.SEHAManager.Domain.Communication;
using System;
using System.IO.Ports;

namespace Belreto.Lantavo.SEHAManager.Domain.Configuration
{
    public static class ActuatorConfigurationManager
    {
        #region Static CTOR

        /// <summary>
        /// Runs before the first access to any static member, so every property already holds the
        /// stored values. If loading throws (for example on an unreadable monitoring duration), the
        /// exception surfaces as a TypeInitializationException.
        /// </summary>
        static ActuatorConfigurationManager()
        {
            LoadConfiguration();
        }

        #endregion

        #region Public static properties

        /// <summary>
        /// Setting the physical layer for communication (the ChannelType value)
        ///             RS232 = 0
        ///             Bluetooth = 1
        ///             RS485 = 2
        /// </summary>
        public static int Ph_Layer { get; set; }

        public static ChannelType Ph_Channel
        {
            // A plain cast with no range check: Ph_Layer 2 gives the ChannelType whose value is 2,
            // and a number with no matching member still casts without error.
            get { return (ChannelType) Ph_Layer; }
        }

        public static int Com_Port{ get; set; }

        public static string Com_Port_Display
        {
            // Builds the port name from the number alone, so Com_Port 4 gives "COM4".
            get { return "COM" + Com_Port.ToString(); }
        }

        public static int Baud_Rate_232{ get; set; }

        public static int Baud_Rate_485{ get; set; }

        /// <summary>
        /// Read timeout defines the maximum wait interval during reading
        /// </summary>
        public static int Read_Timeout{ get; set; }

		public static int Write_Timeout{ get; set; }

        /// <summary>
        /// Flush timeout defines the waiting interval during flush of the serial port
        /// </summary>		
		public static int Flush_Timeout{ get; set; }

        /// <summary>
        /// Channel timeout defines the waiting interval during command sending
        /// </summary>
		public static int Channel_Timeout{ get; set; }

        /// <summary>
        /// Defines the timeout to wait before reading action scheduled (mSec)
        /// </summary>
		public static int Read_ADS_WaitingTime{ get; set; }

        /// <summary>
        /// Read_NoFixedLength_Timeout defines the maximum wait interval during reading of "Variable length"(ADS Blocks tab) type of data
        /// </summary>
		public static int Read_NoFixedLenghtObject_Timeout{ get; set; }

        public static int Com_Parity{ get; set; }

        public static int Com_DataBits{ get; set; }

        public static int Com_StopBits{ get; set; }

        /// <summary>
        /// Intervallo attesa di connessione (mSec)
        /// </summary>
        public static int Bt_Conn_Setup_Time { get; set; }          

		public static string Lang { get; set; }

        public static int ChannelTimerTimeout { get; set; }

        public static uint BtWclReadTimeout { get; set; }

        /// <summary>
        /// Number of try to connect before closing connection
        /// </summary>
        public static int BtWclConnWaitAttempt { get; set; }

        public static int BtWclConnWaitSleepTime { get; set; }

        public static TimeSpan? BtWclMonitoringDuration { get; set; }

        public static ushort BtWclDevnameWaitAttempt { get; set; }

        public static short BtWclDevnameWaitSleeptime { get; set; }

        public static string BtFramework { get; set; }

        public static string Company { get; set; }

        #endregion

        #region Public static methods

        /// <summary>
        /// Load all settings from application user configuration
        /// </summary>
        public static void LoadConfiguration()
        {
            // Communication
            Ph_Layer = Properties.Settings.Default.Ph_Layer;
            // Every property is overwritten from Settings.Default, so values assigned to the
            // properties but never saved are lost when this runs again, including when
            // RestoreDefaultSettings calls it.
            Com_Port = Properties.Settings.Default.Com_Port;
            Baud_Rate_232 = Properties.Settings.Default.Baud_Rate_232;
            Baud_Rate_485 = Properties.Settings.Default.Baud_Rate_485;
            Read_Timeout = Properties.Settings.Default.Read_Timeout;
            Read_ADS_WaitingTime = Properties.Settings.Default.Read_ADS_WaitingTime;
            Read_NoFixedLenghtObject_Timeout = Properties.Settings.Default.Read_NoFixedLenghtObject_Timeout;
            Write_Timeout = Properties.Settings.Default.Write_Timeout;
            Flush_Timeout = Properties.Settings.Default.Flush_Timeout;
            Com_Parity = Properties.Settings.Default.Com_Parity;
            Com_DataBits = Properties.Settings.Default.Com_DataBits;
            Com_StopBits = Properties.Settings.Default.Com_StopBits;
            Bt_Conn_Setup_Time = Properties.Settings.Default.Bt_Conn_Setup_Time;
            Lang = Properties.Settings.Default.Lang;

            // The property and setting names differ here (ChannelTimer_Timeout into
            // ChannelTimerTimeout), and SaveConfiguration maps them back the same way.
            ChannelTimerTimeout = Properties.Settings.Default.ChannelTimer_Timeout;
            Channel_Timeout = Properties.Settings.Default.Channel_Timeout;
            BtWclReadTimeout = Properties.Settings.Default.BtWclReadTimeout;

            BtWclConnWaitAttempt = Properties.Settings.Default.BtWclConnWaitAttempt;
            BtWclConnWaitSleepTime = Properties.Settings.Default.BtWclConnWaitSleepTime;
            // A blank stored duration leaves BtWclMonitoringDuration as it was, which is null on
            // the first load. Otherwise TimeSpan.Parse reads text such as "00:05:00" as five
            // minutes and throws FormatException on text it cannot read.
            if (!String.IsNullOrWhiteSpace(Properties.Settings.Default.BtWclMonitoringDuration))
            {
                BtWclMonitoringDuration = TimeSpan.Parse(Properties.Settings.Default.BtWclMonitoringDuration);
            }
            BtWclDevnameWaitAttempt = Properties.Settings.Default.BtWclDevnameWaitAttempt;
            BtWclDevnameWaitSleeptime = Properties.Settings.Default.BtWclDevnameWaitSleeptime;

            BtFramework = Properties.Settings.Default.BtFramework;

            // Enumerable.Contains uses default string equality, so only a key spelled exactly
            // "company" matches. A missing key gives an empty Company, so ChangeOfflinePassword
            // sees "" rather than null.
            if (ConfigurationManager.AppSettings.AllKeys.Contains("company"))
            {
                Company = ConfigurationManager.AppSettings["company"];
            }
            else
            {
                Company = "";
            }

        }

        /// <summary>
        /// Save all settings to application user configuration
        /// </summary>
        public static void SaveConfiguration()
        {
            // Communication
            Properties.Settings.Default.Ph_Layer = Ph_Layer;
            // Copies the properties back into Settings.Default. BtFramework and Company are read
            // by LoadConfiguration but are not written here.
            Properties.Settings.Default.Com_Port = Com_Port;

            Properties.Settings.Default.Baud_Rate_232 = Baud_Rate_232;
            Properties.Settings.Default.Baud_Rate_485 = Baud_Rate_485;
            Properties.Settings.Default.Read_Timeout = Read_Timeout;
            Properties.Settings.Default.Read_NoFixedLenghtObject_Timeout = Read_NoFixedLenghtObject_Timeout;
            Properties.Settings.Default.Write_Timeout = Write_Timeout;
            Properties.Settings.Default.Flush_Timeout = Flush_Timeout;
            Properties.Settings.Default.Read_ADS_WaitingTime = Read_ADS_WaitingTime;
            Properties.Settings.Default.ChannelTimer_Timeout = ChannelTimerTimeout;
            Properties.Settings.Default.Com_Parity = Com_Parity;
            Properties.Settings.Default.Com_DataBits = Com_DataBits;
            Properties.Settings.Default.Com_StopBits = Com_StopBits;
            Properties.Settings.Default.Bt_Conn_Setup_Time = Bt_Conn_Setup_Time;
			Properties.Settings.Default.Lang = Lang;
            Properties.Settings.Default.Channel_Timeout = Channel_Timeout;
            Properties.Settings.Default.BtWclReadTimeout = BtWclReadTimeout;

            Properties.Settings.Default.BtWclConnWaitAttempt = BtWclConnWaitAttempt;
            Properties.Settings.Default.BtWclConnWaitSleepTime = BtWclConnWaitSleepTime;
            // A null duration is stored as an empty string, which LoadConfiguration treats as no
            // value, and TimeSpan.ToString output such as "00:05:00" parses back to the same span.
            if (BtWclMonitoringDuration.HasValue)
            {
                Properties.Settings.Default.BtWclMonitoringDuration = BtWclMonitoringDuration.Value.ToString();
            }
            else
            {
                Properties.Settings.Default.BtWclMonitoringDuration = String.Empty;
            }
            Properties.Settings.Default.BtWclDevnameWaitAttempt = BtWclDevnameWaitAttempt;
            Properties.Settings.Default.BtWclDevnameWaitSleeptime = BtWclDevnameWaitSleeptime;

            // Save persists every value currently held in Settings.Default, including any assigned
            // elsewhere, not only the ones copied above.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Settings restoration to default value(user configuration, set .config file)
        /// </summary>
        public static void RestoreDefaultSettings()
        {
			// Reset returns the settings to their configured defaults and Reload re-reads
			// Settings.Default. LoadConfiguration must follow, or the static properties would keep
			// their previous values.
			Properties.Settings.Default.Reset();
            Properties.Settings.Default.Reload();

            LoadConfiguration();
        }

        /// <summary>
        /// Modifica la password di accesso all'applicazione in modalità OFFLINE
        /// </summary>
        /// <param name="newPwd"></param>
        public static void ChangeOfflinePassword(string newPwd)
        {
            // The upper-cased Company is compared with one fixed name, so any casing of that name
            // picks a separate company-specific setting, and every other value, including an empty
            // Company, uses Offline. Either way the encoded password is saved at once, without
            // SaveConfiguration, and Save also persists any other pending changes in
            // Settings.Default.
            if(Company.ToUpper().Equals("VELLEDEX"))
            {
                Properties.Settings.Default.OfflineVelledex = Rijndael.Encode(newPwd);
                Properties.Settings.Default.Save();
            }
            else
            {
                Properties.Settings.Default.Offline = Rijndael.Encode(newPwd);
                Properties.Settings.Default.Save();
            }
        }
        #endregion
    }
}

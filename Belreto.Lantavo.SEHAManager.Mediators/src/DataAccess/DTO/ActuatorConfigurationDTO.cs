using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The user settings of the communication, as shown and edited by the user.
    /// </summary>
    public class ActuatorConfigurationDTO
    {
        /// <summary>
        /// These settings are plain ints with no range check here, so callers must validate the
        /// values before use.
        /// </summary>
        public int Baud_Rate_232 { get; set; }

        public int Baud_Rate_485 { get; set; }

        public int Bt_Conn_Setup_Time { get; set; }

        public int Com_DataBits { get; set; }

        public int Com_Parity { get; set; }

        public int Com_Port { get; set; }

        public int Com_StopBits { get; set; }

        public string Lang { get; set; }

        public ActuatorChannelDTO Channel { get; set; }

        /// <summary>
        /// Channels is not created here and may be null; each entry pairs a ChannelType with the
        /// text shown for it.
        /// </summary>
        public List<ActuatorChannelDTO> Channels { get; set; }

        public int Read_NoFixedLenghtObject_Timeout { get; set; }

        public int Channel_Timeout { get; set; }
    }
}

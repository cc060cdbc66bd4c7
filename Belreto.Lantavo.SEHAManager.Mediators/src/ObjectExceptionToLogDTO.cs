using System;
using Belreto.Lantavo.SEHAManager.Domain;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;

namespace Belreto.Lantavo.SEHAManager.Mediators
{
    /// <summary>
    /// This DTO class represent DTO info about exception caught when handling an expanded phisical object (ex.: GRAPH object)
    /// </summary>
    public class ObjectExceptionToLogDTO
    {
        /// <summary>
        /// OcEvent must not be null, because FormatString calls Replace on it and would throw.
        /// </summary>
        public ObjectExceptionToLogDTO(string ID, string Desc, string OcEvent)
        {
            this.ObjectID = ID;
            this.ObjectDescription = Desc;
            this.ObjectEvent = FormatString(OcEvent);
        }

        /// <summary>
        /// Object ID
        /// </summary>
        public string ObjectID { get; private set; }

        /// <summary>
        /// Object Description
        /// </summary>
        public string ObjectDescription { get; private set; }

        /// <summary>
        /// Additional Info (or expanded object frame)
        /// </summary>
        public string ObjectEvent { get; private set; }

        /// <summary>
        /// This method format a string, replacing unwanted character combinations and/or characters
        /// </summary>
        /// <param name="Message">message</param>
        /// <returns></returns>
        private string FormatString(string Message)
        {
            // Each carriage return becomes ". " so a multi-line event fits on one log line;
            // "a\r\nb" becomes "a. \nb", and line feeds are kept.
            return Message.Replace("\r", ". ");
        }

    }
}

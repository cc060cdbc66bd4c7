/*
 * Holds an object's id, description and event text for logging, all set once in the constructor.
 * Every carriage return in the event text becomes ". ", and a null event text throws in the
 * constructor.
 */
using System;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    public class ObjectExceptionToLog
    {
        public ObjectExceptionToLog(string id, string desc, string ocEvent)
        {
            this.ObjectID = id;
            this.ObjectDescription = desc;
            this.ObjectEvent = FormatString(ocEvent);
        }

        public string ObjectID { get; private set; }
        public string ObjectDescription { get; private set; }
        public string ObjectEvent { get; private set; }

        private string FormatString(string Message)
        {
            return Message.Replace("\r", ". ");
        }
    }
}

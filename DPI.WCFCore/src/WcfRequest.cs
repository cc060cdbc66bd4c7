/*
 * Serializable request payload with data, timestamp and validity flag, converted to and from
 * Request.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.DataAccess;

namespace SOLRELIO.WCFCore
{
    [DataContract]
    public class WcfRequest
    {
        private object _Data;

        [DataMember]
        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        /// <summary>
        /// An unset timestamp stays at DateTime.MinValue, and IsValid starts true, so a blank
        /// request counts as valid.
        /// </summary>
        private DateTime _TimeStamp = DateTime.MinValue;
        [DataMember]
        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
            set { _TimeStamp = value; }
        }

        private bool _IsValid = true;

        [DataMember]
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        public WcfRequest()
        {
        }

        /// <summary>
        /// Sets all three fields at once; data may be any object and is stored by reference.
        /// </summary>
        public WcfRequest(object data, DateTime timeStamp, bool isValid)
        {
           this._Data = data;
           this._TimeStamp = timeStamp;
           this._IsValid = isValid;
        }

        /// <summary>
        /// Copies the three values into a new Request; Data is shared by reference, not duplicated.
        /// </summary>
        public Request CloneToRequest()
        {
            return new Request
                           {
                               Data = Data,
                               IsValid = IsValid,
                               TimeStamp = TimeStamp
                           };
        }

        /// <summary>
        /// Null maps to null, which lets WcfIOBuffer convert a buffer that has no request.
        /// </summary>
        public static WcfRequest CloneToWcfRequest(Request request)
        {
            if (request == null)
            {
                return null;
            }
            return new WcfRequest
                                 {
                                     Data = request.Data,
                                     IsValid = request.IsValid,
                                     TimeStamp = request.TimeStamp
                                 };
        }
    }
}

/*
 * Serializable response payload with data, timestamp and validity flag, converted to and from
 * Response.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.DataAccess;

namespace SOLRELIO.WCFCore
{
    [DataContract]
    public class WcfResponse
    {
        private object _Data;
        [DataMember]
        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        /// <summary>
        /// Unset timestamps read as DateTime.MinValue and IsValid starts true, so an empty response
        /// built here reports as valid.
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

        public WcfResponse()
        {
        }

        /// <summary>
        /// Sets data, timestamp and validity together; the data object is kept by reference.
        /// </summary>
        public WcfResponse(object data, DateTime timeStamp, bool isValid)
        {
            this._Data = data;
            this._TimeStamp = timeStamp;
            this._IsValid = isValid;
        }

        /// <summary>
        /// Builds a Response with the same three values; afterwards Data points to the same object
        /// in both.
        /// </summary>
        public Response CloneToResponse()
        {
            return new Response
                           {
                               Data = Data,
                               IsValid = IsValid,
                               TimeStamp = TimeStamp
                           };
        }

        /// <summary>
        /// Returns null for null input, so WcfIOBuffer can carry a buffer without a response.
        /// </summary>
        public static WcfResponse CloneToWcfResponse(Response response)
        {
            if (response == null)
            {
                return null;
            }

            return new WcfResponse
                                 {
                                     Data = response.Data,
                                     IsValid = response.IsValid,
                                     TimeStamp = response.TimeStamp
                                 };
        }
    }
}

/*
 * Data contract twin of IOBuffer: an ID, an address, a timestamp and a request/response pair,
 * converted in both directions. The nested request and response are converted by WcfRequest and
 * WcfResponse, whose static converters map null to null.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.DataAccess;

namespace SOLRELIO.WCFCore
{
    [DataContract]
    public class WcfIOBuffer
    {
        private long _ID;

        private int _Address;

        private DateTime _DateTime;

        private WcfRequest _RequestData;

        private WcfResponse _ResponseData;
        [DataMember]
        public long ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        [DataMember]
        public int Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        [DataMember]
        public DateTime DateTime
        {
            get { return _DateTime; }
            set { _DateTime = value; }
        }

        [DataMember]
        public WcfRequest RequestData
        {
            get { return _RequestData; }
            set { _RequestData = value; }
        }

        [DataMember]
        public WcfResponse ResponseData
        {
            get { return _ResponseData; }
            set { _ResponseData = value; }
        }

        /// <summary>
        /// A buffer built here starts with empty request and response objects rather than nulls.
        /// </summary>
        public WcfIOBuffer()
        {
            _RequestData = new WcfRequest();
            _ResponseData = new WcfResponse();
        }

        /// <summary>
        /// Checks each part for null before converting, because a setter or a serializer that skips
        /// this constructor can leave either part null. A null part stays null in the IOBuffer.
        /// </summary>
        public IOBuffer CloneToIOBuffer()
        {
            return new IOBuffer
                       {
                           Address = Address,
                           ID = ID,
                           DateTime = DateTime,
                           RequestData = RequestData == null ? null : RequestData.CloneToRequest(),
                           ResponseData = ResponseData == null ? null : ResponseData.CloneToResponse()
                       };
        }

        /// <summary>
        /// Returns null for a null buffer. Otherwise the scalar fields are copied, and null request
        /// or response parts stay null through the nested converters.
        /// </summary>
        public static WcfIOBuffer CloneToWcfItem(IOBuffer buffer)
        {
            if (buffer == null)
            {
                return null;
            }

            return new WcfIOBuffer
                       {
                           Address = buffer.Address,
                           ID = buffer.ID,
                           DateTime = buffer.DateTime,
                           RequestData = WcfRequest.CloneToWcfRequest(buffer.RequestData),
                           ResponseData = WcfResponse.CloneToWcfResponse(buffer.ResponseData)
                       };
        }
    }
}

/*
 * Data contract form of a channel query, mapped field by field to and from ChannelQuery by two
 * static converters. Each converter returns null for null input. It copies Data, Context, the
 * write flag, the reference string and the command number by assignment. It hands the nested async
 * result to the matching WcfAsynQueryResult converter, which passes a null through as null.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.Network;
using SOLRELIO.Common;
namespace SOLRELIO.WCFCore
{
    [DataContract]
    public class WcfChannelQuery
    {
        private Object _Data;
        [DataMember]
        public Object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        private WcfAsynQueryResult _AsyncResult;
        [DataMember]
        public WcfAsynQueryResult AsyncResult
        {
            get { return _AsyncResult; }
            set { _AsyncResult = value; }
        }

        private OperationContext _Context;
        [DataMember]
        public OperationContext Context
        {
            get { return _Context; }
            set { _Context = value; }
        }

        private Boolean _IsWriteRequest;
        [DataMember]
        public Boolean IsWriteRequest
        {
            get { return _IsWriteRequest; }
            set { _IsWriteRequest = value; }
        }

        /// <summary>
        /// Defaults to an empty string, so a query built with the parameterless constructor does
        /// not start with a null reference string.
        /// </summary>
        private string _DTMCommunicaitonReference = string.Empty;
        [DataMember]
        public string DTMCommunicaitonReference
        {
            get { return _DTMCommunicaitonReference; }
            set { _DTMCommunicaitonReference = value; }
        }

        private byte _CommandNumber;
        [DataMember]
        public byte CommandNumber
        {
            get { return _CommandNumber; }
            set { _CommandNumber = value; }
        }
        public WcfChannelQuery()
        {
        }

        /// <summary>
        /// The as-cast means an AsyncResult that is not an AsyncQueryResult reaches the nested
        /// converter as null, so the copy gets a null AsyncResult. Data and Context are shared by
        /// reference with the source query.
        /// </summary>
        public static WcfChannelQuery CloneToWcfChannelQuery(ChannelQuery query)
        {
            if (query == null)
            {
                return null;
            }

            return new WcfChannelQuery
                       {
                           Data = query.Data,
                           Context = query.Context,
                           IsWriteRequest = query.IsWriteRequest,
                           DTMCommunicaitonReference = query.DTMCommunicaitonReference,
                           CommandNumber = query.CommandNumber,
                           AsyncResult = WcfAsynQueryResult.CloneToWcfAsyncResult(query.AsyncResult as AsyncQueryResult)
                       };
        }

        /// <summary>
        /// Reverse of CloneToWcfChannelQuery; no cast is needed here because AsyncResult is already
        /// typed as WcfAsynQueryResult.
        /// </summary>
        public static ChannelQuery CloneToChannelQuery(WcfChannelQuery wcfChannelQuery)
        {
            if (wcfChannelQuery==null)
                        {
                            return null;
                        }

            return new ChannelQuery
                       {
                           Data = wcfChannelQuery.Data,
                           Context = wcfChannelQuery.Context,
                           IsWriteRequest = wcfChannelQuery.IsWriteRequest,
                           CommandNumber = wcfChannelQuery.CommandNumber,
                           DTMCommunicaitonReference = wcfChannelQuery.DTMCommunicaitonReference,
                           AsyncResult = WcfAsynQueryResult.CloneToAsyncQueryResult(wcfChannelQuery.AsyncResult)
                       };
        }
    }
}

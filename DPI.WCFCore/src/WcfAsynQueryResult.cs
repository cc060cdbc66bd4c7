/*
 * Carries an asynchronous query result across the service boundary as a data contract and converts
 * it to and from AsyncQueryResult. Both static converters return null for null input and copy only
 * the response and the completion flag.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.Network;
namespace SOLRELIO.WCFCore
{
   [DataContract]
    public class WcfAsynQueryResult
    {
       /// <summary>
       /// Starts as an empty ChannelResponse, so a newly constructed instance has a non-null
       /// Response until a caller or converter assigns another.
       /// </summary>
       private ChannelResponse _Response = new ChannelResponse();
        private Boolean _CompletionStatus;
        [DataMember]
       public ChannelResponse Response
       {
            get { return _Response; }
            set { _Response = value; }
       }

        [DataMember]
       public Boolean IsCompleted
       {
           get { return _CompletionStatus; }
           set { _CompletionStatus = value; }
       }
       public WcfAsynQueryResult()
       {
       }
       /// <summary>
       /// The as-cast turns a Response that is not a ChannelResponse into null, so such a response
       /// is dropped rather than raising an exception.
       /// </summary>
       public static WcfAsynQueryResult CloneToWcfAsyncResult(AsyncQueryResult asyncResult)
       {
           if(asyncResult==null)
           {
               return null;
           }
           return new WcfAsynQueryResult
                      {
                          Response = asyncResult.Response as ChannelResponse,
                          IsCompleted = asyncResult.IsCompleted
                      };
       }

       public static AsyncQueryResult CloneToAsyncQueryResult(WcfAsynQueryResult wcfAsyncQueryResult)
       {
           if(wcfAsyncQueryResult==null)
           {
               return null;
           }

           return new AsyncQueryResult
                      {
                          Response = wcfAsyncQueryResult.Response,
                          IsCompleted = wcfAsyncQueryResult.IsCompleted
                      };
       }
    }
}

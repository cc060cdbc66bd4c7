using System;
using System.Linq;
using SOLRELIO.Network;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Interface class to handle the management of requests between
    /// DTM and Communicator
    /// </summary>
    public interface ITransactionManager : IDisposable
    {
        /// <summary>
        /// Starts FDT transaction manager
        /// </summary>
        /// <param name="communicationReference">Communication reference</param>
        /// <param name="schemaPath">Directory having channel parameter schema</param>
        /// <param name="dataBaseConfiguration">Database configuration</param>
        /// <returns>Returns status</returns>
        bool Start(string communicationReference, string schemaPath, DataBaseConfiguration dataBaseConfiguration);

        /// <summary>
        /// Closes and cleans up resource
        /// </summary>
        /// <returns>Returns status</returns>
        bool Stop();

        /// <summary>
        /// Requests from DTM to TM
        /// </summary>
        /// <param name="query">Request as communication query</param>
        /// <returns>Returns status</returns>
        bool Enqueue(IChannelQuery query);

        /// <summary>
        /// Removes transaction by sessionID
        /// </summary>
        /// <param name="sessionID">Session ID</param>
        /// <param name="ignoreWriteRequests">Flag to ignore/flush unsed write requests</param>
        void DequeueBySessionID(string sessionID, bool ignoreWriteRequests = true);

        /// <summary>
        /// Handles response for a given invokeID of a request
        /// </summary>
        /// <param name="invokeId">Invoke ID</param>
        /// <param name="responseXml">Response xml</param>
        void HandleTransactionResponse(string invokeId, string responseXml);
    }
}

/*
 * Base for managers that send XML transaction requests over the FDT communication interface one at
 * a time. Queries are added to a priority heap under a lock; Start launches a background thread
 * that polls the heap every 5 ms, sets _CurrentRequest, calls the derived ExecuteRequest and, if
 * that returns true, waits on _TransactionEvent for up to _TransactionTimeout ms before taking the
 * next query. Derived classes send with TransactionRequest and receive replies in
 * HandleTransactionResponse; the wait ends early only if _TransactionEvent is set. Dispose and
 * DequeueBySessionID remove pending queries and mark their async results completed with a Bad
 * status and no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using C5;
using SOLRELIO.Client;
using SOLRELIO.Network;
using Jigfdt.Fdt100;

namespace SOLRELIO.DTM
{
    public abstract class TransactionManager : ITransactionManager, IDisposable
    {
        #region Fields
        //Communication ProjectId
        protected string _CommunicationReference = string.Empty;
        //ItransactionRequest Timer
        protected int _TransactionTimeout = 10000;
        //SOLRELIO Protocol Schema folder path
        protected string _SchemaPath = string.Empty;
        //SOLRELIO ProtocolID
        protected string _ProtocolID = string.Empty;
        private GlobalInterfaceTableManger _GIT;
        /// <summary>
        /// Fetched once from the global interface table in the constructor; if that fails it stays
        /// null, Enqueue then refuses every query and TransactionRequest logs and returns false.
        /// </summary>
        private IFdtCommunication _FdtCommunication;

        //Request queue for Performing operations
        private object _RequestQueueLock;
        /// <summary>
        /// C5 interval heap; each Prio entry keeps the handle returned by Add so it can later be
        /// deleted directly.
        /// </summary>
        protected IPriorityQueue<Prio<IChannelQuery>> _RequestQueue;
        /// <summary>
        /// Left pointing at the last query the worker took; Dispose fails its async result if it is
        /// set, because that query is no longer in the heap.
        /// </summary>
        protected IChannelQuery _CurrentRequest;

        private Thread _TransactionRequestThread;
        //Flag to indicate that the Transactional Requests should be stopped processing
        private bool _StopRequests = false;

        //This event would be signalled once a response for the transaction request is received
        protected AutoResetEvent _TransactionEvent;
        
        protected DataBaseConfiguration _DataBaseConfiguration;
        #endregion

        #region Constructor
        /// <summary>
        /// Only creates the empty queue and its lock and resolves the communication interface; no
        /// work is processed until Start.
        /// </summary>
        public TransactionManager(GlobalInterfaceTableManger git)
        {
            _GIT = git;

            _RequestQueue = new IntervalHeap<Prio<IChannelQuery>>();
            _RequestQueueLock = new object();
            // The interface type's GUID is the key under which the interface is held in the global
            // table, here and in Dispose.
            Guid fdtCommGuid = typeof (IFdtCommunication).GUID;
            try
            {
                _FdtCommunication = _GIT.GetInterfaceFromGlobal(fdtCommGuid) as IFdtCommunication;
            }
            catch (Exception ex)
            {
                Log.ErrorException("TransactionManager::TransactionManager: Unable to typecast the  the IFdtCommunication interface from GIT. {0}", ex);
            }
        }
        #endregion

        #region Protected Methods
        protected abstract bool ExecuteRequest();
        public abstract void HandleTransactionResponse(string invokeId, string responseXml);
        #endregion

        #region ITransactionManager

        # region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // The worker is aborted only when isDisposable is true; the unregistering and the
                // failing of queued work below run in either case.
                if (_TransactionRequestThread != null)
                {
                    _TransactionRequestThread.Abort();
                    _TransactionRequestThread = null;
                }
            }
            //Interface UnRegistrations
            try
            {
                Guid fdtCommGuid = typeof(IFdtCommunication).GUID;
                bool fdtCommUnRegister = _GIT.UnRegisterInterfaceFromGlobal(fdtCommGuid);
                if (!fdtCommUnRegister)
                {
                    Log.Error("TransactionManager::Dispose: Unable to unregister the  IFdtCommunication interface from GIT.");
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("TransactionManager::Dispose: Unable to unregister the  IFdtCommunication interface from GIT. {0}", ex);
            }
            // Works on a snapshot so entries can be deleted while iterating; each pending query is
            // removed and its async result completed with Bad and null data, so anything polling
            // it sees a finished failure.
            List<Prio<IChannelQuery>> requestList = GetRequests();
            if (requestList != null)
            {
                foreach (Prio<IChannelQuery> prio in requestList)
                {
                    if (prio != null)
                    {
                        DeleteRequest(prio.Handle);
                        if (prio.data != null && prio.data.AsyncResult != null)
                        {
                            AsyncQueryResult queryResult = prio.data.AsyncResult as AsyncQueryResult;
                            if (queryResult != null)
                            {
                                queryResult.IsCompleted = true;
                                queryResult.Response.StatusCode = Common.StatusCode.Bad;
                                queryResult.Response.Data = null;
                            }
                        }
                    }
                }
            }

            // The worker removed this query from the heap with DeleteMin, so the loop above never
            // sees it and it is failed here separately.
            if (_CurrentRequest != null)
            {
                AsyncQueryResult queryResult = _CurrentRequest.AsyncResult as AsyncQueryResult;
                if (queryResult != null)
                {
                    queryResult.IsCompleted = true;
                    queryResult.Response.StatusCode = Common.StatusCode.Bad;
                    queryResult.Response.Data = null;
                }
            }
            _GIT = null;
            _FdtCommunication = null;
            _DataBaseConfiguration = null;
            // Forces a full collection after the interface and configuration references are
            // dropped.
            GC.Collect();
            try
            {
                GC.WaitForFullGCComplete();
            }
            catch (NotImplementedException)
            {
                // Mono lacks it; GC.Collect has finished the collection already.
            }
        }
        # endregion


        /// <summary>
        /// A fresh AutoResetEvent replaces any earlier one, the worker is a background thread so it
        /// does not keep the process alive, and its name is a new GUID string; the method always
        /// returns true.
        /// </summary>
        public bool Start(string communicationReference, string schemaPath, DataBaseConfiguration dataBaseConfiguration)
        {
            bool isSuccess = true;
            _CommunicationReference = communicationReference;
            _SchemaPath = schemaPath;
            _DataBaseConfiguration = dataBaseConfiguration;

            //Reset the event state
            _TransactionEvent = new AutoResetEvent(false);

            //Start Request processing
            _StopRequests = false;
            _TransactionRequestThread = new Thread(ProcessTransactionRequest);
            _TransactionRequestThread.IsBackground = true;
            _TransactionRequestThread.Name = Guid.NewGuid().ToString();
            _TransactionRequestThread.Start();

            return isSuccess;
        }

        /// <summary>
        /// Sets the flag the loop checks and aborts the worker; queued queries stay in the heap and
        /// their results are left untouched.
        /// </summary>
        public bool Stop()
        {
            bool isSuccess = false;
            _StopRequests = true;

            if (_TransactionRequestThread != null)
            {
                _TransactionRequestThread.Abort();
                _TransactionRequestThread = null;
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns false without queuing when the communication interface was not obtained; the
        /// priority comes from query.Context.Priority, so a null query or Context throws here.
        /// </summary>
        public bool Enqueue(IChannelQuery query)
        {
            bool isSuccess = false;
            if (_FdtCommunication != null)
            {
                IPriorityQueueHandle<Prio<IChannelQuery>> priorityQueueHandle = null;
                Prio<IChannelQuery> channelPrio = new Prio<IChannelQuery>(query, query.Context.Priority);
                lock (_RequestQueueLock)
                {
                    //Enqueue
                    isSuccess = _RequestQueue.Add(ref priorityQueueHandle, channelPrio);
                    if (isSuccess)
                    {
                        // The handle is stored on the entry so DeleteRequest can remove this exact
                        // entry later.
                        channelPrio.Handle = priorityQueueHandle;
                    }
                }
            }
            return isSuccess;
        }

        public bool DequeueByInvokeID(string invokeID)
        {
            return false;
        }

        /// <summary>
        /// Removes every queued query whose context session ID matches, ignoring case, whatever its
        /// type. With ignoreWriteRequests true, the default, removed write queries are dropped
        /// without touching their async result, while other removed queries are completed with Bad
        /// and no data. Example: a read and a write for session "A" both leave the queue, and only
        /// the read's result is failed; the query already running is not affected.
        /// </summary>
        public void DequeueBySessionID(string sessionID, bool ignoreWriteRequests = true)
        {
            List<Prio<IChannelQuery>> requestList = GetRequests(sessionID);
            if (requestList != null && requestList.Count > 0)
            {
                foreach (Prio<IChannelQuery> prio in requestList)
                {
                    if (prio != null && prio.data != null)
                    {
                        DeleteRequest(prio.Handle);
                        IChannelQuery query = prio.data;
                        if (query != null && !(query.IsWriteRequest && ignoreWriteRequests))
                        {
                            AsyncQueryResult queryResult = query.AsyncResult as AsyncQueryResult;
                            if (queryResult != null)
                            {
                                queryResult.IsCompleted = true;
                                queryResult.Response.StatusCode = Common.StatusCode.Bad;
                                queryResult.Response.Data = null;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Queue Methods
        /// <summary>
        /// Returns a copy of the heap's entries taken under the lock, or null if the heap is null.
        /// </summary>
        private List<Prio<IChannelQuery>> GetRequests()
        {
            List<Prio<IChannelQuery>> requestList = null;
            lock (_RequestQueueLock)
            {
                if (_RequestQueue != null)
                {
                    requestList = _RequestQueue.ToList();
                }
                else
                {
                    Log.Error(string.Format("ChannelBase::GetRequests:_RequestQueue pointer is null. Failed to get request collection."));
                }
            }
            return requestList;
        }

        /// <summary>
        /// Entries with null data or Context are skipped, and the match compares
        /// SessionID.ToString() with the given ID, ignoring case.
        /// </summary>
        private List<Prio<IChannelQuery>> GetRequests(string sessionID)
        {
            List<Prio<IChannelQuery>> requestList = null;
            lock (_RequestQueueLock)
            {
                if (_RequestQueue == null)
                {
                    Log.Error(string.Format("TransactionManager::GetRequests:_RequestQueue pointer is null. Failed to get request collection for the session ID {0}.", sessionID.ToString()));
                }
                else
                {
                    requestList = _RequestQueue.Where(R => R.data != null && R.data.Context != null &&
                        string.Equals(R.data.Context.SessionID.ToString(), sessionID, StringComparison.OrdinalIgnoreCase)).ToList();
                }
            }
            return requestList;
        }

        /// <summary>
        /// Removes the entry directly by its heap handle, taking the queue lock itself.
        /// </summary>
        private void DeleteRequest(IPriorityQueueHandle<Prio<IChannelQuery>> handle)
        {
            lock (_RequestQueueLock)
            {
                if (_RequestQueue != null)
                {
                    _RequestQueue.Delete(handle);
                }
                else
                {
                    Log.Error("TransactionManager::DeleteRequest:_RequestQueue pointer is null. Unable to delete the request.");
                }
            }
        }
        #endregion

        protected void ProcessTransactionRequest()
        {
            while (!_StopRequests)
            {
                // The sleep runs on every pass, so an empty queue is polled about 200 times a
                // second and each query starts at least 5 ms after the previous one ends.
                Thread.Sleep(5);
                //Get Next ChannelQuery
                IChannelQuery query = GetNextRequest();
                if (query != null)
                {
                    //Reset the transaction event
                    if (_TransactionEvent != null)
                    {
                        // Clearing here discards a signal left by a late response to the previous
                        // query, so it cannot end this query's wait early.
                        _TransactionEvent.Reset();
                    }

                    _CurrentRequest = query;

                    // If ExecuteRequest returns false there is no wait, and the next query is
                    // taken on the next pass.
                    bool isSuccess = ExecuteRequest();
                    if (isSuccess)
                    {
                        if (_TransactionEvent != null)
                        {
                            // The result of WaitOne is not checked, so a timeout and a received
                            // response lead to the same next step.
                            _TransactionEvent.WaitOne(_TransactionTimeout);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null on an empty queue; otherwise it removes and returns the minimum entry by
        /// Prio's ordering, so priority decides which query runs next.
        /// </summary>
        private IChannelQuery GetNextRequest()
        {
            IChannelQuery query = null;
            lock (_RequestQueueLock)
            {
                if (_RequestQueue.Count <= 0)
                    return query;

                Prio<IChannelQuery> prio = _RequestQueue.DeleteMin();
                if (prio == null)
                {
                    Log.Debug("TransactionManager::GetNextRequest:Request queue is null.");
                    return query;
                }
                query = prio.data;
            }
            return query;
        }

        /// <summary>
        /// Returns false when the interface is missing or the call throws; every exception is
        /// logged and not rethrown, so callers see only the bool.
        /// </summary>
        protected bool TransactionRequest(string requestID, string xmlRequestData)
        {
            bool isSuccess = false;
            try
            {
                if (_FdtCommunication != null)
                {
                    isSuccess = _FdtCommunication.TransactionRequest(requestID, xmlRequestData);
                }
                else
                {
                    Log.Error(string.Format("TransactionManager::TransactionRequest: Unable to get the IFdtCommunication interface from GIT"));
                }
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException ex)
            {
                Log.ErrorException("TransactionManager::TransactionRequest: Unable to typecast the  the IFdtCommunication interface from GIT. {0}", ex);
            }
            catch (System.Reflection.TargetException ex)
            {
                Log.ErrorException("TransactionManager::TransactionRequest: Unable to typecast the  the IFdtCommunication interface from GIT. {0}", ex);
            }
            catch (Exception ex)
            {
                Log.ErrorException("TransactionManager::TransactionRequest: Unable to typecast the  the IFdtCommunication interface from GIT. {0}", ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns an empty string if Start has not supplied a configuration or Dispose has cleared
        /// it.
        /// </summary>
        protected string GetResourcePath(string fileName)
        {
            if (_DataBaseConfiguration == null)
            {
                Log.Error(string.Format("TransactionManager::GetResourcePath : DataBase Configuration is NULL"));
                return string.Empty;
            }
            return _DataBaseConfiguration.GetFilePath(fileName);
        }
    }
}

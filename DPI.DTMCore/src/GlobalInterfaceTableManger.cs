using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Keeps one COM object per interface GUID and hands it out per thread through a per-thread
    /// global interface table cookie, so each apartment gets a marshalled proxy instead of the raw
    /// pointer.
    /// </summary>
    public class GlobalInterfaceTableManger: IDisposable
    {
        /// <summary>
        /// Three lock objects exist, but the public methods other than Dispose hold
        /// _InterfaceMapLockObject around all dictionary access. The other two are taken only
        /// inside the property getters.
        /// </summary>
        private object _InterfaceMapLockObject = new object();
        private object _ThreadCookieMapObject = new object();
        private object _ThreadGITMapObject = new object();

        private Dictionary<Guid, Object> _InterfaceMap;
        /// <summary>
        /// This map is keyed by ManagedThreadId. Each thread's inner map holds one cookie per GUID,
        /// valid only in that thread's table from _ThreadGITMap.
        /// </summary>
        private Dictionary<int, Dictionary<Guid, uint>> _ThreadCookieMap;
        /// <summary>
        /// Entries here are added together with _ThreadCookieMap and removed together when the
        /// thread's last cookie is revoked.
        /// </summary>
        private Dictionary<int, IGlobalInterfaceTable> _ThreadGITMap;
        
        /// <summary>
        /// The lock here covers only fetching the reference; the public methods hold the same lock
        /// while they use the dictionaries, so operations on them are serialized.
        /// </summary>
        private Dictionary<Guid, Object> InterfaceMap
        {
            get
            {
                lock (_InterfaceMapLockObject)
                {
                    return _InterfaceMap;
                }
            }
        }

        public Dictionary<int, Dictionary<Guid, uint>> ThreadCookieMap
        {
            get
            {
                lock (_ThreadCookieMapObject)
                {
                    return _ThreadCookieMap;
                }
            }
        }

        public Dictionary<int, IGlobalInterfaceTable> ThreadGITMap
        {
            get
            {
                lock (_ThreadGITMapObject)
                {
                    return _ThreadGITMap;
                }
            }
        }

        public GlobalInterfaceTableManger()
        {
            _InterfaceMap = new Dictionary<Guid, object>();
            _ThreadCookieMap = new Dictionary<int,Dictionary<Guid,uint>>();
            _ThreadGITMap = new Dictionary<int,IGlobalInterfaceTable>();
        }

        private IGlobalInterfaceTable GetGlobalInterfaceObject()
        {
            // A new table is obtained on each call. It is called only on a thread's first request,
            // so each thread gets one table.
            GlobalInterfaceTable gitTable = new GlobalInterfaceTable();
            return gitTable.GetRunningObjectTable();
        }

        /// <summary>
        /// Re-registering a GUID replaces the stored object; existing thread cookies still refer to
        /// the previous one.
        /// </summary>
        public void RegisterInterfaceInGlobal(object pUnk, Guid guid)
        {
            lock (_InterfaceMapLockObject)
            {
                if (InterfaceMap.ContainsKey(guid))
                {
                    InterfaceMap.Remove(guid);
                }
                // The replacement happens under the lock, so a concurrent GetInterfaceFromGlobal
                // never sees the GUID missing in between.
                InterfaceMap.Add(guid, pUnk);
            }
        }

        /// <summary>
        /// Removes only the stored object, and only when delete is true; cookies already registered
        /// on threads stay in place.
        /// </summary>
        public bool UnRegisterInterfaceFromGlobal(Guid guid, bool delete = false)
        {
            // A call with only a GUID binds to the per-thread overload below, so this one is
            // reached only when delete is passed explicitly. A GUID stored with a null object is
            // kept and gives false.
            bool retVal = false;
            lock (_InterfaceMapLockObject)
            {
            if (delete)
            {
                // Remove the object pointer obtained
                if (InterfaceMap.ContainsKey(guid))
                {
                    Object obj = InterfaceMap[guid];
                    if (obj != null)
                    {
                        retVal = InterfaceMap.Remove(guid);
                    }
                }
            }
            }

            return retVal;
        }

        /// <summary>
        /// Revokes the cookie for the calling thread only; other threads keep theirs.
        /// </summary>
        public bool UnRegisterInterfaceFromGlobal(Guid guid)
        {
            // Unregister from current thread
            bool retVal = false;
            // Cookies are found by the calling thread's id, so this must run on the thread that
            // obtained the interface.
            int threadId = Thread.CurrentThread.ManagedThreadId;

            lock (_InterfaceMapLockObject)
            {
            // Check if the thread ID is available
            if (ThreadCookieMap.ContainsKey(threadId))
            {
                // Get the entry for the cookie
                Dictionary<Guid, uint> cookieMap = ThreadCookieMap[threadId];

                // Find the cookie for the given GUID
                if (cookieMap.ContainsKey(guid))
                {
                    uint cookie = cookieMap[guid];

                    if (ThreadGITMap.ContainsKey(threadId))
                    {
                        // Get the GIT for the thread
                        IGlobalInterfaceTable gitObject = ThreadGITMap[threadId];

                        // Remove the entry
                        if (gitObject != null)
                        {
                            // Revoking drops the table's own reference to the registered object.
                            gitObject.RevokeInterfaceFromGlobal(cookie);
                        }
                    }

                    // Remove the Cookie entries and GIT entries too
                    cookieMap.Remove(guid);
                    // True means the cookie entry existed on this thread, even when no table was
                    // found to revoke it from.
                    retVal = true;
                    // When a thread has no cookies left its table is released and both thread maps
                    // lose the entry, so the next request on that thread starts afresh.
                    if (cookieMap.Count <= 0)
                    {
                        IGlobalInterfaceTable threadGitObject;
                        if (ThreadGITMap.TryGetValue(threadId, out threadGitObject) && threadGitObject != null)
                        {
                            // ReleaseComObject drops the runtime wrapper's reference at once
                            // instead of waiting for garbage collection.
                            Marshal.ReleaseComObject(threadGitObject);
                        }

                        ThreadCookieMap.Remove(threadId);
                        ThreadGITMap.Remove(threadId);
                    }
                }
            }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the interface for the calling thread, registering it with that thread's table on
        /// first use; null if the GUID was never registered.
        /// </summary>
        public object GetInterfaceFromGlobal(Guid guid)
        {
            Object retVal = null;

            lock (_InterfaceMapLockObject)
            {

            // A managed object needs no marshalling between apartments: it is handed out as it is.
            Object registered;
            // Marshal.IsComObject is false for plain .NET objects, so they bypass the table and no
            // cookie is recorded for them.
            if (InterfaceMap.TryGetValue(guid, out registered) && registered != null && !Marshal.IsComObject(registered))
            {
                return registered;
            }

            // Get the Managed thread Id
            int threadId = Thread.CurrentThread.ManagedThreadId;

            // Get the cookies for the thread
            Dictionary<Guid, UInt32> cookieMap = null;

            // Get the GIT object for the thread
            IGlobalInterfaceTable gitObject = null;

            // The cookie and table maps are added together, so a thread present in one is expected
            // in the other.
            if (ThreadCookieMap.ContainsKey(threadId))
            {
                // Get the GIT for the thread.
                gitObject = ThreadGITMap[threadId];
                // A null table or cookie map for a known thread yields null rather than a fresh
                // registration.
                if (gitObject == null)
                {
                    return retVal;
                }

                // Get the Cookies map for the thread
                cookieMap = ThreadCookieMap[threadId];
                if (cookieMap == null)
                {
                    return retVal;
                }

                // If the cookie exist, querry the interface
                if (cookieMap.ContainsKey(guid))
                {
                    uint cookie;
                    cookie = cookieMap[guid];
                    // Get the interface form the GIT
                    retVal = gitObject.GetInterfaceFromGlobal(cookie, ref guid);
                }
                else if (InterfaceMap.ContainsKey(guid))
                {
                    // If the cookie does not exist, register the COM object with
                    // the GIT for tthe current thread
                    retVal = InterfaceMap[guid];
                    // First request for this GUID on a thread that already has a table reuses that
                    // table.
                    uint cookie = gitObject.RegisterInterfaceInGlobal(retVal, ref guid);
                    // Add the cookies to the map
                    cookieMap.Add(guid, cookie);
                    // The object just registered is read back through the table, so the caller
                    // gets the reference for this thread's apartment instead of the stored one.
                    retVal = gitObject.GetInterfaceFromGlobal(cookie, ref guid);
                }
            }
            else
            {
                // This thread has no entry in the map. So create COM object
                // and add this thread and its COM object tothe map. This helps
                // in hosting the COM object in multiple STAs
                if (InterfaceMap.ContainsKey(guid))
                {
                    // A thread's first request creates its table and records it with the cookie so
                    // later calls and revocation use the same table.
                    gitObject = GetGlobalInterfaceObject();
                    retVal = InterfaceMap[guid];
                    // Registration happens before either map is updated, so if it throws, no
                    // half-filled entry for the thread is left.
                    uint cookie = gitObject.RegisterInterfaceInGlobal(retVal, ref guid);
                    cookieMap = new Dictionary<Guid, uint>();
                    cookieMap.Add(guid, cookie);
                    ThreadCookieMap.Add(threadId,cookieMap);
                    ThreadGITMap.Add(threadId,gitObject);
                    retVal = gitObject.GetInterfaceFromGlobal(cookie, ref guid);
                }
            }
            }

            // The result is null when the GUID is unknown, whether or not the thread already holds
            // a table.
            return retVal;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the stored objects but does not revoke thread cookies or release the per-thread
        /// tables.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(InterfaceMap!=null)
                {
                    foreach (var item in InterfaceMap)
                    {
                        if (item.Value != null)
                        {
                            object obj = item.Value;
                            obj = null;
                        }
                    }
                    InterfaceMap.Clear();
                }
            }
        }
    }
}

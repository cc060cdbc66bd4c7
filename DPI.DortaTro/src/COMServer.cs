/*
 * Runs a COM server's lifetime around a Win32 message loop on the calling thread. Run returns at
 * once if a run is already active. Otherwise it calls the overridable PreMessageLoop hook and
 * pumps messages until a quit message arrives, and PostMessageLoop then revokes the class object,
 * disposes the GC timer and waits. Unlock posts that quit message to _MainThreadID when the lock
 * count reaches zero, while Exit posts it at once.
 */
using System;
using System.Threading;

namespace SOLRELIO.DortaTro
{
    public class COMServer
    {
        #region Variables

        protected object _SyncRoot = new object();
        protected bool _IsRunning;
        protected uint _MainThreadID;
        protected int _LockCount;
        protected Timer _GCTimer;
        protected uint _CookieObj;

        #endregion Variables

        #region Garbage Collection

        /// <summary>
        /// Its signature matches TimerCallback, so _GCTimer can call it.
        /// </summary>
        protected static void GarbageCollect(object stateInfo)
        {
            // We want to do this asynchronously.
            GC.Collect();
        }

        #endregion Garbage Collection

        #region Message Loop and Server Run

        virtual protected void PreMessageLoop()
        {
        }

        protected void RunMessageLoop()
        {
            MSG msg;
            // GetMessage returns false once it retrieves WM_QUIT, which is what ends the loop
            // after Unlock or Exit posts one.
            while (NativeMethod.GetMessage(out msg, IntPtr.Zero, 0, 0))
            {
                NativeMethod.TranslateMessage(ref msg);
                NativeMethod.DispatchMessage(ref msg);
            }
        }

        protected void PostMessageLoop()
        {
            // Revoke the class factory
            if (_CookieObj != 0) COMNative.CoRevokeClassObject(_CookieObj);

            // Terminate the GC timer
            if (_GCTimer != null) _GCTimer.Dispose();

            // Wait for other threads to finish
            System.Threading.Thread.Sleep(1000);
        }

        public void Run()
        {
            lock (_SyncRoot)
            {
                // Only let this run once, or it will unregister our server
                if (_IsRunning)
                    return;
                // The flag is set inside the lock, so two concurrent Run calls cannot both pass
                // the check.
                _IsRunning = true;
            }

            try
            {
                this.PreMessageLoop();
                try
                {
                    this.RunMessageLoop();
                }
                finally
                {
                    this.PostMessageLoop();
                }
            }
            finally
            {
                // This is cleared even if a hook throws, so Run can be called again afterwards.
                _IsRunning = false;
            }
        }

        #endregion Message Loop and Server Run

        #region Lock and Exit

        public int Lock()
        {
            return Interlocked.Increment(ref _LockCount);
        }

        public int Unlock()
        {
            int count = Interlocked.Decrement(ref _LockCount);
            // Example: with one lock held, Unlock moves the count from 1 to 0 and asks the main
            // thread to quit; any count above zero leaves the loop running.
            if (count == 0)
                NativeMethod.PostThreadMessage(_MainThreadID, WM.QUIT, UIntPtr.Zero, IntPtr.Zero);
            return count;
        }

        public void Exit()
        {
            NativeMethod.PostThreadMessage(_MainThreadID, WM.QUIT, UIntPtr.Zero, IntPtr.Zero);
        }

        #endregion Lock and Exit

        #region Properties

        public int GetLockCount()
        {
            return _LockCount;
        }

        #endregion Properties
    }
}

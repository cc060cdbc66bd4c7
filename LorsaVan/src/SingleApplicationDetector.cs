using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;

namespace PRINENOR
{
    /// <summary>
    /// Description : Class to restrict launch of multiple windows on appliction startup <br />
    /// </summary>
    public static class SingleApplicationDetector
    {
        #region "Private Members"
        private static Semaphore _Semaphore;
        #endregion

        #region "Public Methods"
        /// <summary>
        /// Detect if the application is running
        /// </summary>
        /// <returns>true / false</returns>
        public static bool IsRunning()
        {
            Object[] attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
            // The assembly must carry a GuidAttribute; with none, attrs is empty and GetValue(0)
            // throws before the try block.
            string appID = ((System.Runtime.InteropServices.GuidAttribute)attrs.GetValue(0)).Value.ToString();
            string vaPipe = @"Global\" + appID;
            try
            {
                // A "Global\" name makes the semaphore visible across all sessions on the machine,
                // so a second copy is detected even under another logon.
                _Semaphore = Semaphore.OpenExisting(vaPipe, SemaphoreRights.Synchronize);
                // The handle opened here only served the check, so it is released straight away.
                Close();
                return true;
            }
            catch (Exception)
            {
                // This process keeps the semaphore open for its lifetime so later launches find
                // it; it is never signalled, only used as a named marker.
                _Semaphore = new Semaphore(0, 1, vaPipe);
                return false;
            }
        }

        /// <summary>
        /// Close the application
        /// </summary>
        public static void Close()
        {
            if (_Semaphore != null)
            {
                _Semaphore.Close();
                _Semaphore = null;
            }
        }
        #endregion
    }
}

using System;
using System.IO;
using System.Threading;
using SOLRELIO.Application;
using SOLRELIO.WCFService;

namespace LorsaVanService.Tests
{
    /// <summary>
    /// LorsaVanService started in this process the way the service control manager (or mono-service)
    /// starts it: OnStart reads the endpoint from this test assembly's config, which is the service's
    /// shipped App.config (net.tcp on 127.0.0.1).
    /// </summary>
    internal class TestService : SOLRELIOWcfWindowsService, IDisposable
    {
        /// <summary>
        /// The preference file of the service (next to DPI.dll), removed so each service starts from
        /// the defaults.
        /// </summary>
        public static string PreferenceFile
        {
            get { return App.GetAbsoultePath("PreferenceSetting.xml"); }
        }

        public static TestService Start()
        {
            // The file is deleted before the service is built so that it starts from the defaults;
            // File.Delete does not throw when the file is absent.
            File.Delete(PreferenceFile);
            TestService service = new TestService();
            // If the port is taken, OnStart throws and no TestService is returned.
            service.OnStart(null);
            return service;
        }

        /// <summary>
        /// OnStop disposes the service object and closes the host.
        /// </summary>
        public new void Dispose()
        {
            OnStop();
            File.Delete(PreferenceFile);
        }

        /// <summary>
        /// Waits until the condition holds or the time is up, and returns the last answer.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int milliseconds)
        {
            // The condition is checked at least once, even when the time given is zero.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                // Checks every 50 ms until the deadline passes.
                Thread.Sleep(50);
            }
            return true;
        }
    }
}

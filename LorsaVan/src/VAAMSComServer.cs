using System;
using System.Threading;
using SOLRELIO.DortaTro;

namespace PRINENOR.DortaTro
{
    /// <summary>
    /// The program's COM local server for an AMS launch (-Embedding): its message loop serves the
    /// requests AMS sends while the program runs. Run starts the loop on a thread of its own, so the
    /// start of the program goes on; Exit or the last Unlock ends it.
    /// </summary>
    public class VAAMSComServer : COMServer
    {
        private static readonly VAAMSComServer _Instance = new VAAMSComServer();

        private VAAMSComServer()
        {
        }

        public static VAAMSComServer Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Starts the server's message loop on its own (STA) thread and returns.
        /// </summary>
        public new void Run()
        {
            // Run is hidden with new, not overridden: a call through a COMServer reference runs
            // the base loop on the caller's thread and blocks.
            var thread = new Thread(() => base.Run());
            // Background, so the loop alone does not keep the process alive once the other threads
            // end.
            thread.IsBackground = true;
            // The apartment must be set before Start; the thread's apartment cannot be changed
            // once it is running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs on the loop's thread before the loop: Exit and Unlock post their quit message to this
        /// thread, and unused COM objects are collected every 5 s.
        /// </summary>
        protected override void PreMessageLoop()
        {
#pragma warning disable 618
            // Read here, on the loop's thread, because Run returns on the caller's thread before
            // the loop starts.
            _MainThreadID = (uint)AppDomain.GetCurrentThreadId();
#pragma warning restore 618
            // First collection after 5000 ms, then every 5000 ms.
            _GCTimer = new Timer(new TimerCallback(GarbageCollect), null, 5000, 5000);
        }
    }
}

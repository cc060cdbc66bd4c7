namespace SOLRELIO.Util
{
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// A High Performance Timer.  This timer is extremely low overhead but will report a fair amount
    /// of cpu time if you actually keep it spinning.  Use Stop(), Start() and IsExpired to manage 
    /// timer events.
    /// </summary>
    public class HiPerfTimer
    {
        /// <summary>
        /// The Kernel32 calls are tried first. The wrappers below switch to Stopwatch for good
        /// after the first load failure.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        private static extern bool Kernel32QueryPerformanceCounter(
            out long lpPerformanceCount);


        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
        private static extern bool Kernel32QueryPerformanceFrequency(
            out long lpFrequency);

        /// <summary>
        /// True where Kernel32 is missing (Mono on Linux); the counter then comes from Stopwatch.
        /// </summary>
        private static bool _UseStopwatch;

        private static bool QueryPerformanceCounter(out long lpPerformanceCount)
        {
            // _UseStopwatch is only ever set, never cleared, so after one DllNotFoundException or
            // EntryPointNotFoundException the native call is not tried again in this process.
            if (!_UseStopwatch)
            {
                try
                {
                    return Kernel32QueryPerformanceCounter(out lpPerformanceCount);
                }
                catch (System.Exception ex) when (ex is System.DllNotFoundException || ex is System.EntryPointNotFoundException)
                {
                    _UseStopwatch = true;
                }
            }
            // Stopwatch timestamps are in Stopwatch.Frequency units. The constructor reads the
            // frequency first, so counter and frequency come from the same source.
            lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp();
            return true;
        }

        private static bool QueryPerformanceFrequency(out long lpFrequency)
        {
            if (!_UseStopwatch)
            {
                try
                {
                    return Kernel32QueryPerformanceFrequency(out lpFrequency);
                }
                catch (System.Exception ex) when (ex is System.DllNotFoundException || ex is System.EntryPointNotFoundException)
                {
                    _UseStopwatch = true;
                }
            }
            lpFrequency = System.Diagnostics.Stopwatch.Frequency;
            return true;
        }

        /// <summary>
        /// Values in performance-counter ticks; _Frequency is ticks per second.
        /// </summary>
        private long _StartTime;
        private long _ExpiryTime;
        private long _Frequency;
        private bool _TimerSet;

        /// <summary>
        /// Construct an instance of a high performance timer.
        /// </summary>
        public HiPerfTimer()
        {
            _StartTime = 0;

            // The frequency is read once per instance. Start(ms) relies on it to turn milliseconds
            // into counter ticks.
            if (QueryPerformanceFrequency(out _Frequency) == false)
            {
                // high-performance counter not supported 

                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Start the timer.  Once started a timer cannot be started again without first having
        /// been stopped, otherwise it will have no affect.  Other timer manipulation methods may
        /// be called at any time.
        /// </summary>
        public void Start()
        {
            // Yields the rest of the time slice just before the start time is sampled.
            Thread.Sleep(0);

            // This overload leaves _ExpiryTime unchanged. With no earlier Start(ms) it is 0, so
            // IsExpired reports true at once.
            QueryPerformanceCounter(out _StartTime);
            _TimerSet = true;
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        public void Stop()
        {
            // Stop only clears the flag. Start and expiry ticks are kept, so a later parameterless
            // Start reuses the old expiry.
            _TimerSet = false;
        }

        /// <summary>
        /// Start the timer.  Once started a timer cannot be started again without first having
        /// been stopped, otherwise it will have no affect.  Other timer manipulation methods may
        /// be called at any time.
        /// </summary>
        public void Start(int milliSeconds)
        {
            // A zero or negative milliSeconds puts the expiry at or before the start, so IsExpired
            // is true on the next read. This overload does not yield the time slice first.
            QueryPerformanceCounter(out _StartTime);
            // Example: at a frequency of 10,000,000 and 250 ms, expiry = start + 2,500,000 ticks.
            // Multiplying before dividing keeps sub-second precision.
            _ExpiryTime = _StartTime + (_Frequency * milliSeconds) / 1000;
            _TimerSet = true;
        }

        /// <summary>
        /// Has the timer expired?
        /// </summary>
        /// <returns>True if the timer has been started and has expired.  Otherwise False.</returns>
        public bool IsExpired
        {
            get
            {
                // A stopped or never-started timer counts as expired.
                if (_TimerSet == false)
                {
                    return true;
                }


                long currentTime;

                QueryPerformanceCounter(out currentTime);

                // The comparison is inclusive, so the timer counts as expired once the counter
                // reaches exactly the expiry tick.
                if (_ExpiryTime <= currentTime)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}

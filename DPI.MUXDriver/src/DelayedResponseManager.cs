using System;
using System.Diagnostics;
using System.Timers;

namespace SOLRELIO.MUXDriver
{
    public delegate void DRRequestExecutionDelegate();

    /// <summary>
    /// Raises DRRequestExecution on a timer once SetDRExecutionCycle has been called, and is
    /// disposed to stop it.
    /// </summary>
    public interface IDelayedResponseManager : IDisposable
    {
        event DRRequestExecutionDelegate DRRequestExecution;
        void SetDRExecutionCycle();
        bool IsDRActive { get; }
    }

    /// <summary>
    /// Paces the requests sent again while a device prepares a delayed response: every second for
    /// ten ticks, then at double the interval, and no more once the interval has gone past 32
    /// seconds.
    /// </summary>
    public class DelayedResponseManager : IDelayedResponseManager
    {
        /// <summary>
        /// Ten cycles at each interval of 1, 2, 4, 8, 16 and 32 seconds add up to 630 seconds.
        /// </summary>
        private const int Timeout = 630 * 1000;

        private Timer _ExecutionTimer;
        /// <summary>
        /// The timeout window starts when the manager is created, not at SetDRExecutionCycle, so
        /// IsDRActive turns false 630 seconds after construction.
        /// </summary>
        private readonly Stopwatch _TimeOutWatch = Stopwatch.StartNew();
        private bool _TimedOut;
        private int _DRCounter;
        private DRRequestExecutionDelegate _DRRequestExecution;

        public DelayedResponseManager()
        {
            _ExecutionTimer = new Timer(1000);
            _ExecutionTimer.Elapsed += _DRExecutionTimer_Elapsed;
            // The timer runs from construction. Each tick disables it, so a further tick needs
            // SetDRExecutionCycle.
            _ExecutionTimer.Start();
        }

        public event DRRequestExecutionDelegate DRRequestExecution
        {
            add { _DRRequestExecution += value; }
            remove { _DRRequestExecution -= value; }
        }

        public bool IsDRActive
        {
            get { return !_TimedOut && _TimeOutWatch.ElapsedMilliseconds < Timeout; }
        }

        /// <summary>
        /// Re-arms the cycle, which each tick disables until the request has been sent again.
        /// </summary>
        public void SetDRExecutionCycle()
        {
            if (_ExecutionTimer != null)
            {
                _ExecutionTimer.Enabled = true;
            }
        }

        public void Dispose()
        {
            if (_ExecutionTimer != null)
            {
                _ExecutionTimer.Elapsed -= _DRExecutionTimer_Elapsed;
                _ExecutionTimer.Dispose();
                _ExecutionTimer = null;
            }
        }

        private void _DRExecutionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The field is copied because Dispose may null it on another thread while this handler
            // runs on a timer thread.
            Timer timer = _ExecutionTimer;
            if (timer == null)
            {
                return;
            }

            timer.Enabled = false;
            // After ten ticks at 32 seconds the interval becomes 64, and the next tick fails this
            // check and times out. That makes sixty ticks that raise the event.
            if ((int)(timer.Interval / 1000) <= 32)
            {
                if (++_DRCounter == 10)
                {
                    timer.Interval += timer.Interval;
                    _DRCounter = 0;
                }
            }
            else
            {
                _TimedOut = true;
                // The timer stays disabled and the event is not raised.
                return;
            }

            if (_DRRequestExecution != null)
            {
                // Handlers run on the timer's thread, not the caller's.
                _DRRequestExecution();
            }
        }
    }
}

using System;
using System.Timers;
using SOLRELIO.Util;


namespace SOLRELIO.HartDTM
{
	/// <summary>
	/// Drives delayed-response polling. A timer raises DRRequestExecution each tick, starting at 1
	/// s and doubling after every 10 ticks, while a separate 630 s timer bounds how long IsDRActive
	/// reports true.
	/// </summary>
	internal class DelayedResponseManager : IDelayedResponseManager, IDisposable
	{
		#region Members

		private Timer _ExecutionTimer;
		private HiPerfTimer _TimeOutTimer;
		private int _DRCounter;

		/// <summary>
		/// Ten cycles at each interval of 1, 2, 4, 8, 16 and 32 seconds add up to 630 seconds, so
		/// the overall limit matches the cycle schedule.
		/// </summary>
		private const int Timeout = 630 * 1000;

		#endregion

		#region Constructors

		/// <summary>
		/// Both timers start on construction, so the schedule runs from here, not from when a
		/// handler subscribes.
		/// </summary>
		public DelayedResponseManager()
		{
			//Create and start the cyclic function caller timer
			_ExecutionTimer = new Timer(1000);
			_ExecutionTimer.Elapsed += new ElapsedEventHandler(_DRExecutionTimer_Elapsed);
			_ExecutionTimer.Start();

			//Create and start the timeout timer
			_TimeOutTimer = new HiPerfTimer();
			_TimeOutTimer.Start(Timeout);
		}

		#endregion

		#region Implementation of IDelayedResponseManager

		public bool IsDRActive
		{
			get
			{
				// Reports active only until the overall limit expires or the cycle schedule ends.
				return _TimeOutTimer == null ? false : !_TimeOutTimer.IsExpired;
			}
		}

		/// <summary>
		/// Re-arms the cycle, which each tick disables until the pending requests have been
		/// handled.
		/// </summary>
		public void SetDRExecutionCycle()
		{
			_ExecutionTimer.Enabled = true;
		}

		#endregion

		#region Properties

		#region Events
		private DRRequestExecutionDelegate _DRRequestExecution;
		public event DRRequestExecutionDelegate DRRequestExecution
		{
			add { _DRRequestExecution += value; }
			remove { _DRRequestExecution -= value; }
		}

		#endregion

		#endregion

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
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

		private void Dispose(bool isDisposable)
		{
			if (isDisposable)
			{
				if (_ExecutionTimer != null)
				{
					// The handler is detached before the timer is disposed. _TimeOutTimer is not
					// touched, so IsDRActive keeps following its own clock after Dispose.
					_ExecutionTimer.Elapsed -= _DRExecutionTimer_Elapsed;
					_ExecutionTimer.Dispose();
					_ExecutionTimer = null;
				}
			}
		}

		#endregion

		#region Event Handlers

		void _DRExecutionTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			//Stop the timer until the DR execution requests are processed
			_ExecutionTimer.Enabled = false;

			//Adjust the execution time at an exponential rate.

			if ((int)(_ExecutionTimer.Interval / 1000) <= 32)
			{
				// The interval is compared in whole seconds. After ten ticks at 32 s it becomes 64
				// s, and the first 64 s tick ends the schedule.
				++_DRCounter;
				if (_DRCounter == 10)
				{
					//Double the interval
					_ExecutionTimer.Interval += _ExecutionTimer.Interval;
					_DRCounter = 0; //reset the counter
				}
			}
			//else stop the timeout timer and execute no further requests.
			else
			{
				// Ends the active state without re-arming, so no further requests are sent.
				_TimeOutTimer.Stop();
				return;
			}

			// System.Timers.Timer raises Elapsed on a thread-pool thread, so handlers run there.
			// The timer stays disabled afterwards until SetDRExecutionCycle is called.
			if (_DRRequestExecution != null)
				_DRRequestExecution();

		}

		#endregion

	}
}

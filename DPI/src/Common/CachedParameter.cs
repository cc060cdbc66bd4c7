using System;
using SOLRELIO.Util;

namespace SOLRELIO.Common
{
	public interface ICachedParameter : IDisposable 
	{
		string Name { get; }
		bool IsExpired { get; }
		object Value { get; }

		void InValidate();
		void Update(object value);
	}

	/// <summary>
	/// Holds the last value received for a variable together with a timer that marks when that
	/// value goes stale.
	/// </summary>
	public class CachedParameter : ICachedParameter
	{
		//Private Members
		private VariableDefinition _Definition;
		private HiPerfTimer _Timer;
		private object _Value;

		#region Public Members
		
		/// <summary>
		/// Gets a value that indicates the name of the Variables.
		/// Read Only
		/// </summary>
		public string Name
		{
			get 
			{
				// A cache with no definition reports an empty name, which the collection turns
				// into an empty key.
				if(_Definition != null)
					return _Definition.Name;
				else 
					return String.Empty; 
			}
		}

		public bool IsExpired
		{
			get
			{
				return _Timer.IsExpired;
			}
		}

		/// <summary>
		/// Gets the value of the Variables.
		/// Read Only
		/// </summary>
		public object Value
		{
			get { return _Value; }
		}

		#endregion

		#region CTOR
		public CachedParameter(VariableDefinition definition)
		{
			_Definition = definition;
			_Timer = new HiPerfTimer();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Stops the timer so the value is treated as stale, but the old value itself is kept.
		/// </summary>
		public void InValidate()
		{
			_Timer.Stop();
		}

		public void Update(object value)
		{
			// For example, an Expiry of 5 gives 5000 ms. Expiry values above about 2147483 seconds
			// overflow int.
			int waittime = _Definition.Expiry * 1000; //expiry is given in seconds, the timer takes ms
			// The timer restarts before the value is stored, so each update gives a full expiry
			// window.
			_Timer.Start(waittime);
			_Value = value;
		}
		#endregion

		#region Disposal
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// After disposal the timer is null, so IsExpired, Update and InValidate must not be called
		/// again.
		/// </summary>
		protected void Dispose(bool isDisposable)
		{
			if(isDisposable)
			{
				_Definition = null;
				_Timer.Stop();
				_Timer = null;
			}
		}
		#endregion
	}
}

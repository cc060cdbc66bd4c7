/*
 * Holds one named device value with its definition-driven metadata, its current and previous
 * value, and a change event. Initialize resolves the definition, unit variable, formatter and
 * related refresh variables through the device. UpdateValue then records each new reading, and
 * FireValueChanged notifies subscribers when the text of the value differs from the previous one.
 * FireValueChanged compares the pair that the last UpdateValue left, so it is meaningful only
 * after an update. Dispose releases the definition, enumeration, unit, refresh variables and
 * formatter.
 */
using SOLRELIO.Common;
using SOLRELIO.Network;
using System;
using System.Linq;
using SOLRELIO.Localization;

namespace SOLRELIO.Data
{
	#region ValueChangedEventArgs class area

	/// <summary>
	/// A class for providing information during change of state
	/// </summary>
	public class ValueChangedEventArgs : EventArgs
	{
		#region Public properties area
		public object Value { get; private set; }
		public object OldValue { get; private set; }
		#endregion

		public ValueChangedEventArgs(object value, object oldValue)
		{
			OldValue = oldValue;
			Value = value;
		}
	}

	#endregion

	public class Variable : IVariable, IDisposable
	{
		
		#region Public  Events
		/// <summary>
		/// Subscribing both attaches the handler to the private event and passes it to
		/// NewSubscriberAdded; unsubscribing only detaches it.
		/// </summary>
		public event ValueChangedDelegate ValueChanged
		{
			add
			{
				_ValueChanged += value;
				NewSubscriberAdded(value);
			}
			remove
			{
				_ValueChanged -= value;
			}
		}
		#endregion

		#region Private events area
		private event ValueChangedDelegate _ValueChanged;
		#endregion

		#region Public properties area
		public IDevice Device { get; protected set; }
		public string Name { get; protected set; }
		public object OldValue { get; protected set; }
		public object Value { get; protected set; }
		public DateTime Updated { get; protected set; }
		public VariableDefinition Definition { get; protected set; }
		public EnumerationDefinition Enumeration { get; protected set; }
		public IVariable Unit { get; protected set; }
		public VariableCollection RefreshVariables { get; protected set; }
		public bool IsExpired { get; protected set; }
		public bool IsCacheable { get; protected set; }
		public IValueFormatter Formatter { get; protected set; }
		public DateTime LastReadTimeStamp { get; protected set; }
		#endregion

		#region Public Functions Area

		/// <summary>
		/// To Close the object
		/// </summary>
		public void Close()
		{
			// Drops every subscriber at once; later FireValueChanged calls raise nothing until
			// handlers are added again.
			_ValueChanged = null;
		}

		#endregion

		#region Protected Functions Area

		/// <summary>
		/// A Functionality if somone update the event
		/// </summary>
		/// <param name="valueChanged"></param>
		protected void NewSubscriberAdded(ValueChangedDelegate valueChanged)
		{
		}
		#endregion

		public Variable(string name, IDevice device)
		{
			Name = name;
			Device = device;
			RefreshVariables = new VariableCollection();
		}

		public virtual void Initialize()
		{
			try
			{
				// Device must be set; any exception here or below is logged and swallowed, leaving
				// the variable partly initialized.
				Definition = Device.GetVariableDefinition(Name);
				if (Definition != null)
				{
					IsCacheable = Definition.IsCacheable;
					IsExpired = Definition.IsExpired;
					if (string.IsNullOrEmpty(Definition.Unit) == false)
					{
						Unit = Device.GetVariable(Definition.Unit);
					}
					if (string.IsNullOrEmpty(Definition.Formatter) == false)
					{
						Formatter = Device.GetFormatter(Definition.Formatter);
					}
					if (Definition.Children != null)
					{
						// Only the first child whose type is exactly
						// RelationalVariableCollectionDefinition is used; a subclass of it would
						// not match.
						var relational = Definition.Children.Where(C => C.GetType().Equals(typeof(RelationalVariableCollectionDefinition))).FirstOrDefault() as RelationalVariableCollectionDefinition;
						if (relational != null && relational.Children != null)
						{
							foreach (var child in relational.Children)
							{
								if (child != null)
								{
									var variable = Device.GetVariable(child.Name);
									if (variable != null)
									{
										// Adding a second variable with the same name throws, and
										// the catch below logs it, so the remaining children are
										// skipped.
										RefreshVariables.Add(variable);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.ErrorException(
					   System.Threading.Thread.CurrentThread.ManagedThreadId,
					   System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name,
					   "Exception raised:"+ex.Message,ex);
			}
		}

		public void UpdateValue(object value)
		{
			try
			{
				OldValue = Value;
				this.Value = value;
				Updated = DateTime.Now;
				// The object comparison here is by reference, so two separately boxed equal
				// numbers count as different and still refresh LastReadTimeStamp.
				if (OldValue != Value)
				{
					LastReadTimeStamp = DateTime.Now;
				}								
			}
			catch (Exception exception)
			{
				Log.ErrorException(
					 System.Threading.Thread.CurrentThread.ManagedThreadId,
					System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name,
					"Exception occurred in UpdateValue ", exception);				
			}
		}
		public void UpdateOldValue()
		{
			// Clearing OldValue makes the next FireValueChanged raise the event for any non-null
			// Value, because the first test there then holds.
			OldValue = null;
		}

		public void FireValueChanged()
		{
			try
			{
				if (_ValueChanged != null)
				{
					// Compares the text forms: old 5 and new 5 give "5" on both sides, so no
					// event; old null and new 5 fires; both null stays silent.
					if ((Value != null && OldValue == null) || Value?.ToString() != OldValue?.ToString())
					{
						_ValueChanged(this, new ValueChangedEventArgs(Value, OldValue));
					}
				}
			}
			catch (Exception exception)
			{
				Log.ErrorException(
					System.Threading.Thread.CurrentThread.ManagedThreadId,
					System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name,
					"Exception captured in FireValueChanged function", exception);
			}
		}

		public void UpdateValue(ItemValueResult valueResult)
		{
			// A null valueResult throws here, outside the try of the other overload.
			this.UpdateValue(valueResult.Value);
		}

		#region IDisposable Members

		/// <summary>
		/// Class must be disposed since implements IDispose
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposable)
		{
			if (disposable)
			{
				// Disposing also disposes Unit and, through VariableCollection.Dispose, every
				// variable in RefreshVariables, all of which came from Device lookups in
				// Initialize; each reference is then nulled, so a second Dispose does nothing.
				if (Definition != null)
				{
					Definition.Dispose();
					Definition = null;
				}
				if (Enumeration != null)
				{
					Enumeration.Dispose();
					Enumeration = null;
				}
				if (Unit != null)
				{
					Unit.Dispose();
					Unit = null;
				}
				if (RefreshVariables != null)
				{
					RefreshVariables.Dispose();
					RefreshVariables = null;
				}
				if (Formatter != null)
				{
					Formatter.Dispose();
					Formatter = null;
				}
			}
		}
		#endregion

	}
}

/*
 * Represents one device variable as a bindable item that keeps a user-side value apart from the
 * last value read from the device. Device reads arrive through SetDeviceValue or
 * ForceSetDeviceValue, which update the device value via SetDeviceValueInternal and copy it into
 * Value only while IsHot is false, so a differing user edit that is still pending is not
 * overwritten. User edits arrive through Text, UserValue or SetUserValue, which store Value and
 * recompute IsHot against the device value. SetValue stores a value and raises PropertyChanged for
 * Value, Text and UserValue. GetFormatedText, CompareValues and ValidateDataType all branch on the
 * definition's DataType string.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using SOLRELIO.Client;
using System.Globalization;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.Data
{
	/// <summary>
	/// DataItem contains informations about device data item.
	/// </summary>
	public class DataItem : DataItemBase, IDataItem, IDisposable, INotifyPropertyChanged, ILocalizable
	{
		#region Events

		/// <summary>
		/// Raised through OnDataItemHidden and the three matching protected raisers below, always
		/// with a DataItemEventArgs wrapping this item; Dispose clears all four.
		/// </summary>
		public event DataItemEventArgs.DataItemHiddenEventDelegate DataItemHidden;

		public event DataItemEventArgs.DataItemVisibleEventDelegate DataItemVisible;

		public event DataItemEventArgs.DataItemEnabledEventDelegate DataItemEnabled;

		public event DataItemEventArgs.DataItemDisabledEventDelegate DataItemDisabled;

		#endregion Events

		#region Public Properties

		/// <summary>
		/// Display text. Reading never throws: a formatting failure is logged and yields an empty
		/// string, so ToString and bindings still get a value.
		/// </summary>
		public virtual string Text
		{
			get
			{
				try
				{
					return GetFormatedText();
				}
				catch (Exception exception)
				{
						Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "error while format text",
							exception);
				}
				return string.Empty;
			}
			set
			{
				try
				{
					// SetValue clears this flag while it raises PropertyChanged, so a write to
					// Text made during those notifications does not loop back into SetUserValue.
					if (_TextChangeNotify)
					{
						SetUserValue(value);
					}
				}
				catch (Exception exception)
				{
						Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error in set user value ",
							exception);
				}
			}
		}

		/// <summary>
		/// Reads the current Value; writing goes through SetUserValue, so IsHot is recomputed and
		/// UserValueChanged is raised.
		/// </summary>
		public object UserValue { get { return Value; } set { SetUserValue(value); } }

		/// <summary>
		/// Holds the stored value that SetValue replaced on its last call.
		/// </summary>
		public object OldValue { get; set; }

		#endregion Public Properties

		#region Constructor

		public DataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider) : base(dataItemDefinition, device, stringProvider)
		{
		}

		#endregion Constructor

		#region public methods

		/// <summary>
		/// Turns Value into display text by DataType: null gives "", Float gives five decimals or
		/// e9 notation, UInt32/UInt64 give the raw text, other numeric text gives e9 notation from
		/// 100000 upward, and anything else is returned as is. Trim(new char[1]) strips '\0'
		/// characters from both ends.
		/// </summary>
		public virtual string GetFormatedText()
		{
			if (Value == null)
			{
				return string.Empty;
			}
			// With IsAvoidNaN set, a value whose text is exactly "NaN" is shown as an empty
			// string.
			if (Definition.IsAvoidNaN && Value.ToString().Equals("NaN"))
			{
				try
				{
					return Value.ToString().Replace("NaN", string.Empty);
				}
				catch (Exception exception)
				{
						Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while formatting text",
							exception);
				}
			}

			if (Definition.DataType.Equals("Float"))
			{
				try
				{
					var valueAsDouble = Convert.ToDouble(Value);
					// Example: 123456.7 gives "1.234567000e+005" (nine decimals, three-digit
					// exponent), while 2.5 gives "2.50000".
					if (valueAsDouble >= 100000.0)
					{
						return string.Format("{0:0.00000}", valueAsDouble.ToString("e9").Trim(new char[1]));
					}
					return string.Format("{0:0.00000}", Convert.ToDouble(Value));
				}
				catch (Exception exception)
				{
					Log.ErrorException("Error while formatting text", exception);
				}
			}
				
			try
			{
				if(!string.IsNullOrEmpty(Definition.DataType))
				{
					// These types return their text before the double test below, so 4000000000
					// stays "4000000000" instead of becoming "4.000000000e+009".
					if (Definition.DataType.Equals("UInt32") || Definition.DataType.Equals("UInt64"))
					{
						return Value.ToString();
					}
				}
				 
				double number;
				var isNumeric = Double.TryParse(Value.ToString(), out number);
				// Text that parses as a double is still shown unchanged when DataType is "String".
				if (isNumeric && (Definition.DataType != "String"))
				{
					var valueAsDouble = Convert.ToDouble(Value);
					if (valueAsDouble >= 100000.0)
					{
						return valueAsDouble.ToString("e9").Trim(new char[1]);
					}
					return Value.ToString().Trim(new char[1]);
				}
				return Value.ToString().Trim(new char[1]);
			}
			catch (Exception exception)
			{
					Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while formatting text ",
						exception);
			}
			return string.Empty;
		}

		/// <summary>
		/// Stores a user-entered value. IsHot becomes true when the new Value differs from the last
		/// device value. Anything the guard or the compare throws is logged, and OnUserValueChanged
		/// is raised in every case, even when Value was not changed.
		/// </summary>
		public virtual void SetUserValue(object value)
		{
			try
			{
				Guard.ArgumentNotNull(value, "value");
				Value = value;
				IsHot = ValueCompare.Comapre(_DeviceValue, Value) != 0;
			}
			catch (Exception exception)
			{
				Log.ErrorException("SetUserValue::Error setting user value ",exception);
			}
			OnUserValueChanged(this, new DataItemEventArgs(this));
		}

		protected void OnDataItemHidden()
		{
			if (DataItemHidden != null)
			{
				DataItemHidden(this, new DataItemEventArgs(this));
			}
		}

		protected void OnDataItemVisible()
		{
			if (DataItemVisible != null)
			{
				DataItemVisible(this, new DataItemEventArgs(this));
			}
		}

		protected void OnDataItemEnabled()
		{
			if (DataItemEnabled != null)
			{
				DataItemEnabled(this, new DataItemEventArgs(this));
			}
		}

		protected void OnDataItemDisabled()
		{
			if (DataItemDisabled != null)
			{
				DataItemDisabled(this, new DataItemEventArgs(this));
			}
		}

		/// <summary>
		/// Stores the value and notifies bindings of Value, Text and UserValue, keeping the
		/// previous stored value in OldValue. _TextChangeNotify is false while the three
		/// notifications run and is set back to true after them.
		/// </summary>
		public override void SetValue(object value)
		{
			try
			{
				_TextChangeNotify = false;
				OldValue = _UserValue;
				_UserValue = value;
				OnPropertyChanged("Value");
				OnPropertyChanged("Text");
				OnPropertyChanged("UserValue");
				_TextChangeNotify = true;
			}
			catch (Exception exception)
			{
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while setting value",
					exception);
			}
		}

		public override string ToString()
		{
			return (Name + " = " + Text);
		}

		/// <summary>
		/// Both enum text methods return an empty string here.
		/// </summary>
		public virtual string GetDeviceEnumText()
		{
			return string.Empty;
		}

		public virtual string GetDeviceEnumsText()
		{
			return string.Empty;
		}

		/// <summary>
		/// Applies a value read from the device. The device value is always updated first; Value
		/// takes the read value only when the item is not hot. A null itemValueResult raises an
		/// exception that is caught and logged.
		/// </summary>
		public virtual void SetDeviceValue(ItemValueResult itemValueResult)
		{
			try
			{
				SetDeviceValueInternal(itemValueResult.Value);

				if (IsHot)
				{
					return;
				}
				Value = itemValueResult.Value;
			}
			catch (Exception exception)
			{
				Log.ErrorException("SetUserValue::Error setting user value ",exception);
			}
			
		}

		/// <summary>
		/// Updates the device value and raises DeviceValueChanged only when the compare reports a
		/// difference. IsHot then either compares device and user values or, when IsHotRequired is
		/// set, is forced to that text parsed as a bool ("True" or "false"; other text throws and
		/// is logged).
		/// </summary>
		public void SetDeviceValueInternal(object value)
		{
			try
			{
				if (Definition == null && ValueCompare != null)
				{
					return;
				}

				if (ValueCompare.Comapre(_DeviceValue, value) != 0)
				{
					DeviceValue = value;
					OnDeviceValueChanged(this, new DataItemEventArgs(this));
				}

				if (string.IsNullOrEmpty(Definition.IsHotRequired))
				{
					IsHot = ValueCompare.Comapre(_DeviceValue, _UserValue) != 0;
				}
				else
				{
					IsHot = Convert.ToBoolean(Definition.IsHotRequired);
				}
			}
			catch (Exception exception)
			{
				Log.ErrorException("Error on setting device value ",exception);
			}
		}

		/// <summary>
		/// Updates the device value from a comparer built for the definition's DataType; unlike
		/// SetDeviceValueInternal it leaves IsHot unchanged.
		/// </summary>
		public void SetCharacterizationValue(object value)
		{
			try
			{
				if (Definition == null)
				{
					return;
				}
				var comparer = new ValueComparer(Definition.DataType);
				if (comparer != null && comparer.Comapre(_DeviceValue, value) != 0)
				{
					OnDeviceValueChanged(this, new DataItemEventArgs(this));
					DeviceValue = value;
				}
			}
			catch (Exception exception)
			{
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error on setting device value ",
					exception);
			}
		}
		
		/// <exception cref="ArgumentNullException">itemValueResult is null.</exception>
		public virtual void ForceSetDeviceValue(ItemValueResult itemValueResult)
		{
			// The guard sits outside the try, so a failure on a null argument reaches the caller
			// instead of being logged. The rest follows SetDeviceValue.
			Guard.ArgumentNotNull(itemValueResult, "itemValueResult");

			try
			{		
				SetDeviceValueInternal(itemValueResult.Value);
				if (IsHot)
				{
					return;
				}
				Value = itemValueResult.Value;
			}
			catch (Exception exception)
			{
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception in ForceSetDeviceValue ",
					exception);
			}
			
		}

		/// <summary>
		/// Packs the current user-side Value with the definition name, for a write to the device.
		/// </summary>
		public virtual ItemValue GetWritableValue()
		{
			return new ItemValue(new ItemIdentifier(Definition.Name)) { Value = Value };
		}

		/// <summary>
		/// Builds a read request that carries only the definition name.
		/// </summary>
		public virtual Item GetItemToRead()
		{
			return new Item(new ItemIdentifier(Definition.Name));
		}

		/// <summary>
		/// Returns true when the two values count as equal for this item's DataType; any failed
		/// conversion yields false. Enum text controls always compare equal.
		/// </summary>
		public bool CompareValues(object value1, object value2)
		{
			try
			{
				if (Definition.IsEnumTextControl)
				{
					return true;
				}
				switch (Definition.DataType)
				{
					case "Float":
					case "Double":
					case "Float2Byte":
					case "UInt32BigEndian":
						try
						{
							double dblValue1;
							double dblValue2;
							// First pass: both values are turned into current-culture text and
							// parsed with NumberStyles.Any. A parse failure falls through to the
							// second pass and is not an error.
							if (
								Double.TryParse(Convert.ToString(value1, CultureInfo.CurrentCulture), NumberStyles.Any,
									CultureInfo.CurrentCulture, out dblValue1) &&
								Double.TryParse(Convert.ToString(value2, CultureInfo.CurrentCulture), NumberStyles.Any,
									CultureInfo.CurrentCulture, out dblValue2))
							{
								if (dblValue1 == dblValue2)
								{
									return true;
								}
							}
						}
						catch (Exception exception)
						{
							Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Value conversion process 1",
								exception);
						}

						// Second pass compares at float precision with the invariant culture, so
						// values that differ only past about seven significant digits count as
						// equal.
						try
						{
							if (Convert.ToSingle(value1, CultureInfo.InvariantCulture) ==
								Convert.ToSingle(value2, CultureInfo.InvariantCulture))
							{
								return true;
							}
						}
						catch (Exception exception)
						{
							Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Value conversion process 2",
								exception);
						}

						break;
					case "Int24":
					case "Int64":
					case "UInt8":
					case "UInt64":
					case "Int8":
					case "Byte":
						// Compared as Int64, so 5 and "5" match, and mixed numeric types of the
						// same value match.
						if (Convert.ToInt64(value1) == Convert.ToInt64(value2))
						{
							return true;
						}
						break;
					case "Int16":
						if (Definition.DataType.Equals("Int16"))
						{
							// Floating and string operands are truncated toward zero before the
							// compare: "3.7" and 3 both become 3, and -2.9 becomes -2. A value
							// outside Int16 range throws OverflowException, which is logged and
							// gives false.
							if (value2 is double || value2 is float || value2 is string)
							{
								value2 = Convert.ToInt16(Math.Truncate(Convert.ToDouble(value2)));
							}
						}
						if (Definition.DataType.Equals("Int16"))
						{
							if (value1 is double || value1 is float || value1 is string)
							{
								value1 = Convert.ToInt16(Math.Truncate(Convert.ToDouble(value1)));
							}
						}
						if (Convert.ToInt16(value1) == Convert.ToInt16(value2))
						{
							return true;
						}
						break;
					case "UInt16":

						if (Definition.DataType.Equals("UInt16"))
						{
							if (value2 is double || value2 is float || value2 is string)
							{
								value2 = Convert.ToUInt16(Math.Truncate(Convert.ToDouble(value2)));
							}
						}
						if (Definition.DataType.Equals("UInt16"))
						{
							if (value1 is double || value1 is float || value1 is string)
							{
								value1 = Convert.ToUInt16(Math.Truncate(Convert.ToDouble(value1)));
							}
						}
						if (Convert.ToUInt16(value1) == Convert.ToUInt16(value2))
						{
							return true;
						}
						break;
					case "Int32":
						if (Definition.DataType.Equals("Int32"))
						{
							if (value2 is double || value2 is float || value2 is string)
							{
								value2 = Convert.ToInt32(Math.Truncate(Convert.ToDouble(value2)));
							}
						}
						if (Definition.DataType.Equals("Int32"))
						{
							if (value1 is double || value1 is float || value1 is string)
							{
								value1 = Convert.ToInt32(Math.Truncate(Convert.ToDouble(value1)));
							}
						}
						if (Convert.ToInt32(value1) == Convert.ToInt32(value2))
						{
							return true;
						}

						break;
					case "UInt32":
						if (Definition.DataType.Equals("UInt32"))
						{
							if (value2 is double || value2 is float || value2 is string)
							{
								value2 = Convert.ToUInt32(Math.Truncate(Convert.ToDouble(value2)));
							}
						}
						if (Definition.DataType.Equals("UInt32"))
						{
							if (value1 is double || value1 is float || value1 is string)
							{
								value1 = Convert.ToUInt32(Math.Truncate(Convert.ToDouble(value1)));
							}
						}
						if (Convert.ToUInt32(value1) == Convert.ToUInt32(value2))
						{
							return true;
						}
						break;
					case "Ascii":
					case "String":
					case "Packed":
					case "Time":
					case "Date":
					case "UTCDateTime":
						// Text compare. Convert.ToString turns null into an empty string, so null
						// and "" count as equal.
						if (Convert.ToString(value1) == Convert.ToString(value2))
						{
							return true;
						}
						break;
					default:
						if (Convert.ToString(value1) == Convert.ToString(value2))
						{
							return true;
						}
						break;
				}
			}
			catch (Exception exception)
			{
				
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
				   "Value conversion is failed for: " + Convert.ToString(value1) + " OR " + Convert.ToString(value2) + "For: " + Definition.DataType +"",
					   exception);
				return false;
			}
			return false;
		}

		/// <summary>
		/// Returns false for null or empty text. Float types must convert to a float with the
		/// invariant culture; integer types must convert to Int64, which does not check the
		/// narrower range (300 passes for UInt8). Any other DataType accepts every non-empty value.
		/// </summary>
		public bool ValidateDataType(object value)
		{
			var result = true;
			try
			{
				if (value == null || string.IsNullOrEmpty(value.ToString()))
				{
					return false;
				}
				switch (Definition.DataType)
				{
					case "Float":
					case "Double":
					case "UInt32BigEndian":
					case "Float2Byte":
						Convert.ToSingle(value, CultureInfo.InvariantCulture);
						break;
					case "Int16":
					case "Int24":
					case "Int32":
					case "Int64":
					case "UInt8":
					case "UInt64":
					case "UInt16":
					case "UInt32":
					case "Int8":
						Convert.ToInt64(value);
						break;
				}
			}
			catch (Exception exception)
			{
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
				   "Value conversion is failed for: " + value.ToString(),
					   exception);
				result = false;
			}
			return result;
		}


		#endregion

		#region Protected Methods

		/// <summary>
		/// On disposal drops every subscriber of the four visibility and enablement events, so the
		/// item holds no references to their handlers, then lets the base class release its own
		/// state.
		/// </summary>
		protected override void Dispose(bool isDisposable)
		{
			if (isDisposable)
			{
				DataItemHidden = null;
				DataItemVisible = null;
				DataItemEnabled = null;
				DataItemDisabled = null;
			}
			base.Dispose(isDisposable);
		}
		#endregion Protected Methods

		#region Explicit Interface Members

		/// <summary>
		/// Forwards subscriptions made through the interface to the PropertyChanged event that
		/// OnPropertyChanged raises.
		/// </summary>
		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			add
			{
				PropertyChanged += value;
			}
			remove
			{
				PropertyChanged -= value;
			}
		}

		#endregion Explicit Interface Members
	}
}

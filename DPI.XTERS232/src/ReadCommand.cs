/*
 * Resolves requested items against the data source's configuration into device items, serves
 * values from a result set handed in later, and converts raw device bytes into host values.
 * GetReadCommandParameters builds the device item list. SetReadResult stores the results for that
 * list. The Read overloads then look each requested item up by name in those stored results, so
 * SetReadResult must run before Read can return values. Dispose also disposes the data source
 * given to the constructor.
 */
namespace SOLRELIO.XTERS232
{
	using Common;
	using Data;
	using SOLRELIO.Definitions;

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using System.Reflection;
	using System.Threading;
	using SOLRELIO.Util;

	public class ReadCommand : IReadCommand, IDisposable
	{
		#region Protected Fields

		/// <summary>
		/// Owned by this command: Dispose disposes it, so callers sharing the same data source
		/// cannot use it afterwards.
		/// </summary>
		protected IXTERS232DataSource _DataSource = null;
		/// <summary>
		/// Reused between calls: each GetReadCommandParameters clears and refills this same
		/// instance.
		/// </summary>
		protected XTERS232ItemCollection _ReadCommandParameters = null;
		protected DiagnosticInfoCollection _ReadDiagInfoCollection = null;
		/// <summary>
		/// Set only by SetReadResult; the Read overloads search it by tag name.
		/// </summary>
		protected XTERS232ItemValueResultCollection _XTERS232ItemResultCollection = null;

		#endregion

		#region Constructors

		public ReadCommand(IXTERS232DataSource dataSource)
		{
			_DataSource = dataSource;
			_ReadCommandParameters = new XTERS232ItemCollection();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the shared field rather than a new collection, so a collection returned earlier
		/// is emptied and refilled by the next call. Items whose definition lookup throws are
		/// logged and skipped. Items resolving to a tag already present are dropped. The result can
		/// therefore be shorter than itemsToRead, for example three items with one bad name and two
		/// sharing a tag yield one entry.
		/// </summary>
		public virtual XTERS232ItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
		{
			//Clear the Range collection to read XTERS232 registers
			_ReadCommandParameters.Clear();

			XTERS232CommandDefinition cmdTagDefinition;

			//Identify and create the collection of tag defintion to read XTERS232 registers
			foreach (Item item in itemsToRead)
			{
				// A failure on one item must not stop the remaining items from being resolved.
				try
				{
					//Gets the tag definition w.r.t the item name
					cmdTagDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(item.Name);

					//Prepare the Item to call XTERS232 SDK to read registers
					XTERS232Item xterS232Item = new XTERS232Item(cmdTagDefinition);

					//Add the item unless an item with the same tag is already present
					if (_ReadCommandParameters.Find(p => p.Tag == xterS232Item.Tag) == null)
						_ReadCommandParameters.Add(xterS232Item);
				}
				catch (ConfigurationException ex)
				{
					Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
							 "Error while Configuring in GetReadCommandParameters", ex);
				}
				catch (Exception ex)
				{
	#pragma warning disable  CA1508
					Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
							 "Excpetion Captured in GetReadCommandParameters", ex);
	#pragma warning restore  CA1508
				}
			}
			return _ReadCommandParameters;
		}

		/// <summary>
		/// Keeps references to the given collections; later Read calls see any change made to them.
		/// </summary>
		public void SetReadResult(XTERS232ItemValueResultCollection iconRS232Resultcollection, DiagnosticInfoCollection readDiagInfoCollection)
		{
			_XTERS232ItemResultCollection = iconRS232Resultcollection;
			_ReadDiagInfoCollection = readDiagInfoCollection;
		}



		#endregion
		#region Virtual Methods

		///<summary>
		///It is an internal command to read a defined item data from XTERS232 device.
		///This command inturn reads a larger set of data having the defined item embeded in it.
		///This is done to comply with the way XTERS232 reads the data.
		///</summary>
		public virtual StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo)
		{
			var statusCode = StatusCode.Bad;
			ItemValueResultCollection values = null;
			DiagnosticInfoCollection diagnosticInfoCollection = null;
			ItemCollection itemCollection = new ItemCollection();
			itemCollection.Add(itemToRead);
			// Wraps the single item in a one-element batch so both overloads share the same lookup
			// and conversion path.
			statusCode = Read(context, itemCollection, out values, out diagnosticInfoCollection);

			if (!StatusCode.IsGood(statusCode))
			{
				Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
		   $"ReadCommand::Read: Read item {itemToRead.Name} is failed ");
			}

			// The batch overload adds exactly one value and one diagnostic per input item, so
			// index 0 belongs to itemToRead even when the read failed.
			result = values.ElementAt(0);
			diagnosticInfo = diagnosticInfoCollection.ElementAt(0);
			return statusCode;
		}

		///<summary>
		/// Gets the Item value from the stored read results to provide it to the read clients
		///</summary>
		public virtual StatusCode Read(
			OperationContext context,
			ItemCollection itemsToRead,
			out ItemValueResultCollection values,
			out DiagnosticInfoCollection diagnosticInfoCollection)
		{
			Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

			// Stays Good unless a found result carries an error code; a missing item makes only
			// its own value Bad. With three items where the second has an error status and the
			// third is missing, the call returns the second item's error code. When several items
			// carry errors, the last one wins.
			var statusCode = StatusCode.Good;
			diagnosticInfoCollection = new DiagnosticInfoCollection();
			values = new ItemValueResultCollection();

			foreach (var itemToRead in itemsToRead)
			{
				ItemValueResult itemValueResult = null;
				// Remains Bad unless a matching result is found, whose status then replaces it.
				DiagnosticInfo diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };

				try
				{
					//Initialize by taking the result value if  present in _XTERS232ItemResultCollection
					XTERS232ItemValueResult result = _XTERS232ItemResultCollection
																.Where(MD => MD.Tag.Name == itemToRead.Name).FirstOrDefault();
					if (result != null)
					{
						itemValueResult = GetItemValueResult(result);
						diagnosticInfo.StatusCode = itemValueResult.StatusCode;
						if (StatusCode.IsError((StatusCode)result.StatusCode))
							statusCode = (StatusCode)result.StatusCode;//save the error code to display it to user.
					}
					else
					{
						Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
							$"Read::Read: Read item {itemToRead.Name} is missing ");

						itemValueResult = new ItemValueResult()
						{
							StatusCode = (StatusCode)StatusCode.Bad.Code,
							Name = itemToRead.Name
						};
					}
				}
				catch (ConfigurationException ex)
				{
					diagnosticInfo = ex.DiagnosticInfo;

					itemValueResult = new ItemValueResult()
					{
						StatusCode = (StatusCode)StatusCode.Bad.Code,
						Name = itemToRead.Name
					};

					Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
					"Error while Configuring:", ex);
				}
				finally
				{
					// Runs even if an exception escapes, keeping values and
					// diagnosticInfoCollection index-aligned with itemsToRead.
					values.Add(itemValueResult);
					diagnosticInfoCollection.Add(diagnosticInfo);
				}
			}// itemsToRead List End

			return statusCode;
		}


		protected virtual ItemValueResult GetItemValueResult(XTERS232ItemValueResult itemValueResult)
		{
			// The timestamp is the local time of this conversion, not a time reported by the
			// device.
			var iconItemValueResult = new ItemValueResult()
			{
				Timestamp = DateTime.Now,
				TimestampSpecified = true,
				QualitySpecified = false,
				Name = itemValueResult.Tag.Name,
				StatusCode = (StatusCode)itemValueResult.StatusCode
			};

			if (itemValueResult != null)
			{
				// Only a byte array is converted; any other value type leaves Value null while the
				// status is still copied.
				var rawData = itemValueResult.Value == null ? null : (itemValueResult.Value as byte[]);
				iconItemValueResult.Value = (rawData != null) ? GetHostValue(rawData, itemValueResult.Tag.DeviceToHostConverter) : null;
			}

			return iconItemValueResult;
		}

		protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
		{
			// The converter is chosen by the name stored on the item's tag, so each tag can use
			// its own byte layout.
			var converter = _DataSource.GetDeviceToHostConvertor(deviceToHostConverter);
			XTERS232ItemValueResult convertedValue = new XTERS232ItemValueResult();

			if (data != null)
			{
				var reader = new MemoryStream(data);
				// The converter fills convertedValue through the ref parameter; only its Value is
				// returned and its other fields are discarded.
				converter.Convert(reader, ref convertedValue);
			}
			return convertedValue.Value;
		}
		#endregion
		#region IDisposable Implementation

		public void Dispose()
		{
			this.Dispose(true);
			// Cleanup already ran here, so a finalizer run would have nothing left to do.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposable)
		{
			// Only the explicit Dispose path releases the data source and clears the collections.
			if (isDisposable)
			{
				if (_DataSource != null)
				{
					_DataSource.Dispose();
					_DataSource = null;
				}

				if (_ReadCommandParameters != null)
				{
					_ReadCommandParameters.Clear();
					_ReadCommandParameters = null;
				}

				if (_ReadDiagInfoCollection != null)
				{
					_ReadDiagInfoCollection.Clear();
					_ReadDiagInfoCollection = null;
				}

				if (_XTERS232ItemResultCollection != null)
				{
					_XTERS232ItemResultCollection.Clear();
					_XTERS232ItemResultCollection = null;
				}
			}
		}
		#endregion
	}
}

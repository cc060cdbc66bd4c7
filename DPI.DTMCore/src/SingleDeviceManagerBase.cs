using System;
using Jigfdt.Fdt100;

namespace SOLRELIO.DTM
{
    // Base class that will assist SingleDeviceReader and SingleDeviceWriter
	internal abstract class SingleDeviceManagerBase : IDisposable
	{
		protected DeviceDTMBase _Dtm;
		protected IDtmEvents _DtmEvents;
		protected string _FrameSchemaPath = string.Empty;
		protected string _SystemTag = string.Empty;
		protected string _InvokeID = string.Empty;
		protected CancellationToken _CancellationToken;
		/// <summary>
		/// Set by the caller. The write request manager uses it to choose online or offline mode,
		/// rather than the DTM's live status.
		/// </summary>
		protected CommunicationStatus _ConnectionState;

		public abstract void Execute();
			
		/// <summary>
		/// The cancellation token is set by the caller after construction and is not read by this
		/// base class.
		/// </summary>
		public CancellationToken CancellationToken 
		{
			get
			{
				return _CancellationToken;
			}
			set
			{
				_CancellationToken = value;
			}
		}

		public CommunicationStatus ConnectionState 
		{
			get
			{
				return _ConnectionState;
			}
			set
			{
				_ConnectionState = value;
			}
		}

		/// <summary>
		/// The constructor dereferences dtm, so a null dtm throws here before Initialize can report
		/// it.
		/// </summary>
		public SingleDeviceManagerBase(DeviceDTMBase dtm, string invokeId)
		{
			this._Dtm = dtm;
			// SystemTag and FrameSchemaPath are copied once, so later changes on the DTM are not
			// seen here.
			this._SystemTag = _Dtm.SystemTag;
			this._InvokeID = invokeId;
			this._FrameSchemaPath = _Dtm.FrameSchemaPath;
			
		}

        //Function To Get the CurrentTimeStamp
		protected string GetCurrentTimeStamp()
		{
			// This gives local time with no offset and no fractional seconds, for example
			// 2024-03-05T14:07:09.
			return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
		}

		//Function to call GetLocalizedString function in different class
		protected string GetLocalizedString(string itemLabel)
		{
			// Dereferences _Dtm, so it must not be called after Dispose has cleared it.
			return _Dtm.GetLocalizedString(itemLabel);
		}

		// Function to GetDataItemLabel in localized format for Item Info
		protected string GetDataItemLabel(string itemName)
		{
			// An empty label is returned when the variable definition is unknown, so callers
			// always get a non-null string.
			string strLabel = string.Empty;
			SOLRELIO.Common.VariableDefinition varDef = _Dtm.GetVariableDefinition(itemName);
			if (varDef != null)
			{
				strLabel = GetLocalizedString(varDef.Label);
			}
			else
			{
				Log.Error(string.Format("SingleDeviceManagerBase::GetDataItemLabel:Failed to get the DataItemLabel for the item {0}, variableDefinition pointer is Null", itemName));
			}
			return strLabel;
		}

		// Function to Initialize SingleDeviceManger Object
		public virtual void Initialize()
		{
			// Since the constructor dereferences _Dtm, this branch is reached only after Dispose.
			if (_Dtm == null)
			{
				Log.Error("SingleDeviceManagerBase::Initialize: _Dtm pointer is Null");
				return;
			}

			// The event sink is taken from the container and may stay null, so subclasses must
			// check it before raising events.
			_DtmEvents = _Dtm.FdtContainer as IDtmEvents;
			if (_DtmEvents == null)
			{
				Log.Error("SingleDeviceManagerBase::Initialize: Getting IDtmEvents interface is null.");
			}
		}

		#region Dispose

		// Dispose(bool disposing) executes in two distinct scenarios.
		// If disposing equals true, the method has been called directly or indirectly by a user's code. Managed and unmanaged resources can be disposed.
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// After this, members that use _Dtm, such as GetLocalizedString, throw.
				_Dtm = null;
				_DtmEvents = null;

				// A full collection is forced on every dispose, which blocks the calling thread
				// until the collection finishes.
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
		}
		#endregion
	}
}

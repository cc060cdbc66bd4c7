using System;

using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Defines an <see cref="DeviceReadItems(ItemCollection)"/>, <see cref="DeviceReadItemsAsync(ItemCollection, ResultItemsEventDelegate)"/>, 
	/// <see cref="DeviceWriteItems(ItemValueCollection)"/>, or <see cref="DeviceWriteItemsAsync(ItemValueCollection, ResultItemsEventDelegate)"/> specified in an <see cref="SOLRELIO.Network.IDevice"/>
	/// </summary>
	public class Request : IDisposable
	{		
		#region Properties

		/// <summary>
		/// Gets or sets the <see cref="SOLRELIO.Common.OperationContext"/> for the request.
		/// </summary>
		/// <value>
		/// The <see cref="SOLRELIO.Common.OperationContext"/> for the request.
		/// </value>
		public OperationContext Context
		{
			// Dispose leaves Context untouched; only the async result and the item collection are
			// affected.
			get { return _Context; }
			set { _Context = value; }
		}
		private OperationContext _Context;

		/// <summary>
		/// Gets or sets the <see cref="SOLRELIO.Client.DeviceReadWriteAsyncResult"/> for the request to the device.
		/// </summary>
		/// <value>
		/// The <see cref="SOLRELIO.Client.DeviceReadWriteAsyncResult"/> for the request.
		/// </value>
		public DeviceReadWriteAsyncResult AsyncResult
		{
			get { return _AsyncResult; }
			set { _AsyncResult = value; }
		}
		/// <summary>
		/// The request never disposes this result. Dispose only sets its flags, so the result can
		/// still be read after the request is gone.
		/// </summary>
		private DeviceReadWriteAsyncResult _AsyncResult;		

		#endregion
		#region Methods

		/// <summary>
		/// Releases the resources used by this <see cref="Request"/> class, and optionally releases the memory allocated to it.
		/// </summary>
        public void Dispose()
        {
            // Suppressing finalization is harmless here because no finalizer is shown on these
            // classes.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Releases the resources used by this <see cref="Request"/> class.
		/// </summary>
		/// <param name="disposable">If <c>true</c>, the object will be disposed; otherwise, the object will not be disposed.</param>
        protected virtual void Dispose(bool disposable)
        {
            // Cleanup Managed Resources when disposable is true
            if (disposable)
            {
                // Disposing a request marks its async result as completed and cancelled, so anyone
                // polling it stops waiting. The result object is not disposed here.
                if (_AsyncResult != null)
                {
                    // A request disposed after it finished normally is also flagged cancelled, so
                    // CancelRequest alone does not show that the operation was abandoned.
                    _AsyncResult.IsCompleted = true;
                    _AsyncResult.CancelRequest = true;
                }
            }
        }

		#endregion
	}

	/// <summary>
	/// Defines a <see cref="SOLRELIO.Client.DeviceWriteItems(SOLRELIO.Data.ItemValueCollection)"/> or <see cref="SOLRELIO.Client.DeviceWriteItemsAsync(SOLRELIO.Data.ItemValueCollection, SOLRELIO.Client.ResultItemsEventDelegate)"/>
	/// </summary>
	public class WriteRequest : Request
	{
		#region Properties

		/// <summary>
		/// Gets or sets a <see cref="SOLRELIO.Data.ItemValueCollection"/> to be Read or Written.
		/// </summary>
		/// <value>
		/// The <see cref="SOLRELIO.Data.ItemValueCollection"/> to be Read or Written.
		/// </value>
	    public ItemValueCollection ItemsToWrite
        {
	        get { return _ItemsToWrite; }
	        // Assigning a new collection does not dispose the old one. Only the collection held
	        // when Dispose runs is released.
	        set { _ItemsToWrite = value; }
	    }
		private ItemValueCollection _ItemsToWrite;

		/// <summary>
		/// Gets or sets the <see cref="SOLRELIO.Client.DeviceWriteCallback"/> for the write method invocation.
		/// </summary>
		/// <value>
		/// The <see cref="SOLRELIO.Client.DeviceWriteCallback"/> for the write method invocation.
		/// </value>
	    public DeviceWriteCallback Callback
        {
	        get { return _Callback; }
	        // The callback is not cleared on dispose.
	        set { _Callback = value; }
	    }
		private DeviceWriteCallback _Callback;

		#endregion
		#region Methods

		/// <summary>
		/// Releases the resources used by this <see cref="WriteRequest"/> class.
		/// </summary>
		/// <param name="disposable">If <c>true</c>, the object will be disposed; otherwise, the object will not be disposed.</param>
		protected override void Dispose(bool disposable)
        {
            // Cleanup Managed Resources when disposable is true
            if (disposable)
            {
                if (_ItemsToWrite != null)
                {
                    // The request owns ItemsToWrite; disposing the request disposes that
                    // collection even if the caller still holds it.
                    _ItemsToWrite.Dispose();
                    // Nulling the field makes a repeated Dispose skip the collection, so this
                    // request never disposes it twice. The getter then returns null.
                    _ItemsToWrite = null;
                }
            }

            // The base call runs last, after the items are released, so the async result is
            // flagged after cleanup.
            base.Dispose(disposable);
        }

		#endregion
	}

	/// <summary>
	/// Defines a <see cref="SOLRELIO.Client.DeviceReadItems(SOLRELIO.Data.ItemCollection)"/> or <see cref="SOLRELIO.Client.DeviceReadItemsAsync(SOLRELIO.Data.ItemCollection, SOLRELIO.Client.ResultItemsEventDelegate)"/>
	/// </summary>
	public class ReadRequest : Request
	{
		#region Properties

		/// <summary>
		/// Gets or sets a <see cref="SOLRELIO.Data.ItemCollection"/> to be Read or Written.
		/// </summary>
		/// <value>
		/// The <see cref="SOLRELIO.Data.ItemCollection"/> to be Read or Written.
		/// </value>
		public ItemCollection ItemsToRead
        {
	        get { return _ItemsToRead; }
	        // As with writes, replacing the collection leaves the previous one undisposed.
	        set { _ItemsToRead = value; }
	    }
		private ItemCollection _ItemsToRead;

		/// <summary>
		/// Gets or sets the <see cref="SOLRELIO.Client.DeviceReadCallback"/> for the read method invocation.
		/// </summary>
		/// <value>
		/// The <see cref="SOLRELIO.Client.DeviceReadCallback"/> for the read method invocation.
		/// </value>
		public DeviceReadCallback Callback
        {
	        get { return _Callback; }
	        set { _Callback = value; }
	    }
		private DeviceReadCallback _Callback;
		#endregion
		#region Methods

		/// <summary>
		/// Releases the resources used by this <see cref="ReadRequest"/> class.
		/// </summary>
		/// <param name="disposable">If <c>true</c>, the object will be disposed; otherwise, the object will not be disposed.</param>
		protected override void Dispose(bool disposable)
        {
            // Cleanup Managed Resources when disposable is true
            if (disposable)
            {
                if (_ItemsToRead != null)
                {
                    // The request owns ItemsToRead; the same ownership rule as for writes applies
                    // here.
                    _ItemsToRead.Dispose();
                    // After this, ItemsToRead returns null, and a second Dispose does not touch
                    // the collection again.
                    _ItemsToRead = null;
                }
            }

            // The base is called even when disposable is false. It also acts only when disposable
            // is true, so that call releases nothing.
            base.Dispose(disposable);            
        }

		#endregion
	}


	/// <summary>
	/// Completion is tracked only through IsCompleted; callers poll it rather than block on a wait
	/// handle.
	/// </summary>
	public class DeviceReadWriteAsyncResult : IAsyncResult, IDisposable
	{
		#region Fields

		bool completedSynchronously;
		/// <summary>
		/// Both flags start false and this class never changes them itself. They change only when a
		/// caller assigns IsCompleted or CompletedSynchronously.
		/// </summary>
		bool completionStatus;
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="DeviceReadWriteAsyncResult"/> is canceled.
		/// </summary>
		/// <value>
		///   <c>true</c> if canceled; otherwise, <c>false</c>.
		/// </value>
		public bool CancelRequest { get; set; }

		#endregion


		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceReadWriteAsyncResult"/> class.
		/// </summary>
		public DeviceReadWriteAsyncResult()
		{
			// Nothing in this class reads CancelRequest. Request.Dispose sets it, and callers are
			// left to check it.
			CancelRequest = false;
		}

		#endregion


		#region Methods

		public object AsyncState
		{
			get
			{
				// AsyncState is always the boxed value true, not a caller-supplied state object.
				return true;
			}
		}


		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get
			{
				// AsyncWaitHandle is always null, so code that waits on it would fail; poll
				// IsCompleted instead.
				return null;
			}

		}


		public bool CompletedSynchronously
		{
			get
			{
				return completedSynchronously;
			}
			// IAsyncResult only requires a getter. The public setter lets the completing code
			// record how the operation finished.
			set
			{
				completedSynchronously = value;
			}
		}


		public bool IsCompleted
		{
			get
			{
				return completionStatus;
			}
			// Request.Dispose sets this to true, so a disposed request's result reports completed
			// whether or not the device answered.
			set
			{
				completionStatus = value;
			}
		}


		/// <summary>
		/// The result owns no wait handle or other resource, so there is nothing to release.
		/// Request.Dispose never calls this.
		/// </summary>
		public void Dispose()
		{

		}


		#endregion
	}
}

using System;
using SOLRELIO.Common;
using System.Threading;
using NLog;


namespace SOLRELIO.Network
{
	/// <summary>
	/// Default implementation of AsyncQuery result interface.
	/// </summary>
	public class AsyncQueryResult : IAsyncResult, System.IDisposable
	{
		///<summary>
		/// Default Constructor.
		///</summary>
		public AsyncQueryResult()
		{
		}

		/// <summary>
		/// Every result starts with a non-null, empty response, so readers can set fields on it
		/// without creating one.
		/// </summary>
		private IChannelResponse _MResponse = new ChannelResponse();
		private bool _McompletionStatus = false;
		private bool _McompletedSynchronously = false;
		/// <summary>
		/// Starts at 1, not 0, so a new result already counts as one attempt.
		/// </summary>
		private int _RetryCount = 1;

		///<summary>
		/// Gets or sets Channel Response for the query.
		///</summary>
		public IChannelResponse Response
		{
			get
			{
				return _MResponse;
			}
			set
			{
				_MResponse = value;
			}
		}

		#region IAsyncResult Members

		///<summary>
		/// Gets or sets whether query is completed with asynchronous status.
		///</summary>
		public bool IsCompleted
		{
			get
			{
				// Completion is set by whoever runs the query; nothing here signals a waiter, so
				// callers must poll this flag.
				return _McompletionStatus;
			}
			set
			{
				_McompletionStatus = value;
			}
		}

		///<summary>
		/// Blocks until WaitHandle is set before closing.
		///</summary>
		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get
			{
				// No wait handle is provided; callers that block on AsyncWaitHandle get null.
				return null;
			}
		}

		///<summary>
		/// Gets AsyncState.
		///</summary>
		public object AsyncState
		{
			get
			{
				// The state is always the boxed value true, not a caller-supplied object.
				return true;
			}
		}

		///<summary>
		/// Gets or sets whether query is completed with synchronous status.
		///</summary>
		public bool CompletedSynchronously
		{
			get
			{
				return _McompletedSynchronously;
			}
			set
			{
				_McompletedSynchronously = value;
			}
		}

		/// <summary>
		/// Gets or sets retry count
		/// </summary>
		public int RetryCount
		{
			get
			{
				return _RetryCount;
			}
			set
			{
				_RetryCount = value;
			}
		}

		#endregion

		///<summary>
		/// Dispose.
		///</summary>
		public void Dispose()
		{
		}
	}

    /// <summary>
    /// Default implementation of ChannelQuery interface	
    /// </summary>
    public class ChannelQuery : IChannelQuery
    {

		private string _DTMCommunicaitonReference = string.Empty;
		public string DTMCommunicaitonReference
		{
			get { return _DTMCommunicaitonReference; }
			set { _DTMCommunicaitonReference = value; }
		}

		///<summary>
		/// Default Constructor.
		///</summary>
		public ChannelQuery()
		{
		}

		#region IChannelQuery members
		private object _Data;
		private byte[] _DataBytes;
		private int _Delay;
		private int _RetryDelay;
		private System.IAsyncResult _AsyncResult;
		private OperationContext _Context;
		private byte _CommandNumber;
		private int _FrameType;
		private object _DataValue;

		/// <summary>
		/// Gets or sets Data object for the ChannelQuery
		/// </summary>
		public object Data
		{
			get 
			{
				return _Data;
			}
			set 
			{
                _Data = value;
                // Data that is not OPC client data is treated as a raw byte buffer and also stored
                // in DataBytes. Any other non-byte-array value throws InvalidCastException, and
                // null sets DataBytes to null.
                if (value is OPCClientChannelData == false)
                {
                    // This is the same array, not a copy, so changes through either property are
                    // seen by both.
                    _DataBytes = (byte[])value;
                }
			}
		}

		/// <summary>
		/// Gets or sets DataBytes for the ChannelQuery
		/// </summary>
		public byte[] DataBytes
		{
			get { return _DataBytes; }
			// Setting DataBytes does not update Data, so the two can diverge after this setter is
			// used.
			set { _DataBytes = value; }
		}

		/// <summary>
		/// Gets or sets Delay for the ChannelQuery
		/// </summary>
		public int Delay
		{
			get
			{
				return _Delay;
			}
			set
			{
				_Delay = value;
			}
		}

		/// <summary>
		/// Gets or sets RetryDelay for the ChannelQuery
		/// </summary>
		public int RetryDelay
		{
			get
			{
				return _RetryDelay;
			}
			set
			{
				_RetryDelay = value;
			}
		}

		/// <summary>
		/// Gets or sets AsyncResult for the ChannelQuery
		/// </summary>
		public System.IAsyncResult AsyncResult
		{
			get
			{
				return _AsyncResult;
			}
			set
			{
				_AsyncResult = value;
			}
		}

		/// <summary>
		/// Gets or sets Context for the ChannelQuery
		/// </summary>
		public OperationContext Context
		{
			get
			{
				return _Context;
			}
			set
			{
				_Context = value;
			}
		}

		/// <summary>
		/// Gets or sets CommandNumber for the ChannelQuery
		/// </summary>
		public byte CommandNumber
		{
			get
			{
				return _CommandNumber;
			}
			set
			{
				_CommandNumber = value;
			}
		}

		/// <summary>
		/// Gets or sets FrameType for the ChannelQuery
		/// </summary>
		public int FrameType
		{
			get
			{
				return _FrameType;
			}
			set
			{
				_FrameType = value;
			}
		}

        public bool IsWriteRequest { get; set; } 

		#endregion

		public object DataValue
		{
			get
			{
				return _DataValue;
			}
			set
			{
				_DataValue = value;
			}
		}

		private string _ParameterName;
		private string _Type;
		private int _DirectoryIndex;
		private NamedProperties _ConnectionProperties;

		public string ParameterName
		{
			get
			{
				return _ParameterName;
			}
			set
			{
				_ParameterName = value;
			}
		}

		public string Type
		{
			get
			{
				return _Type;
			}
			set
			{
				_Type = value;
			}
		}

		public int DirectoryIndex
		{
			get
			{
				return _DirectoryIndex;
			}
			set
			{
				_DirectoryIndex = value;
			}
		}

		public NamedProperties ConnectionProperties
		{
			get
			{
				return _ConnectionProperties;
			}
			set
			{
				_ConnectionProperties = value;
			}
		}
    }


    /// <summary>
    /// Default implementation of IChannelResponse interface
    /// </summary>
    public class ChannelResponse : IChannelResponse
    {

        ///<summary>
        /// Default Constructor.
        ///</summary>
        public ChannelResponse()
        {
        }

        #region Private
        private byte[] _Data;
        private StatusCode _StatusCode;
        private DiagnosticInfo _DiagnosticInfo;
        private  object _DataValue;
        /// <summary>
        /// DataValues holds several decoded values, while DataValue holds a single one; the two are
        /// set independently.
        /// </summary>
        private object[] _DataValues;
        #endregion

        #region IChannelResponse Members

        /// <summary>
        /// Gets or sets Data for the ChannelResponse. 
        /// </summary>
        public byte[] Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }

        /// <summary>
        /// Gets or sets StatusCode for the ChannelResponse. 
        /// </summary>
        public StatusCode StatusCode
        {
            get
            {
                return _StatusCode;
            }
            set
            {
                _StatusCode = value;
            }
        }

        /// <summary>
        /// Gets or sets DiagnosticInfo for the ChannelResponse. 
        /// </summary>
        public DiagnosticInfo DiagnosticInfo
        {
            get
            {
                return _DiagnosticInfo;
            }
            set
            {
                _DiagnosticInfo = value;
            }
        }

		/// <summary>
		/// Gets or sets DataValue for the ChannelResponse. 
		/// </summary>
		public object DataValue
		{
			get
			{
				return _DataValue;
			}
			set
			{
				_DataValue = value;
			}
		}

        /// <summary>
        /// Gets or sets DataValue for the ChannelResponse.
        /// </summary>
        public object[] DataValues
        {
            get
            {
                return _DataValues;
            }
            set
            {
                _DataValues = value;
            }
        }


		#endregion
	}
}

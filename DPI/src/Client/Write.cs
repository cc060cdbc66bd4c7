using System;
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Represents the event arguments for an event that is trigger when items are read from an <see cref="SOLRELIO.Network.IDevice"/>.
	/// </summary>
	public class ResultItemsEventArgs
	{
	    /// <summary>
	    /// All fields are set once in the constructor and exposed read-only.
	    /// </summary>
	    private StatusCode _StatusCode;
	    private ItemResultCollection _ItemResultCollection;
	    private DiagnosticInfoCollection _DiagnosticInfoColleciton;

		/// <summary>
		/// Gets the status code of the result.
		/// </summary>
		/// <value>
		/// The status code of the result.
		/// </value>
		public StatusCode StatusCode
        {
	        get { return _StatusCode; }
	    }
		
		/// <summary>
		/// Gets the <see cref="SOLRELIO.Data.ItemResultCollection"/> for the result.
		/// </summary>
		/// <value>
		/// The <see cref="SOLRELIO.Data.ItemResultCollection"/> for the result.
		/// </value>
		public ItemResultCollection ItemResultCollection
        {
	        get { return _ItemResultCollection; }
	    }			
		
		/// <summary>
		/// Gets the diagnostic info colleciton for the result.
		/// </summary>
		/// <value>
		/// The diagnostic info colleciton for the result.
		/// </value>
		public DiagnosticInfoCollection DiagnosticInfoColleciton
        {
	        get { return _DiagnosticInfoColleciton; }
	    }			

		/// <summary>
		/// Initializes a new instance of the <see cref="ResultItemsEventArgs"/> class.
		/// </summary>
		/// <param name="statusCode">The <see cref="SOLRELIO.Common.StatusCode"/> for the result.</param>
		/// <param name="results">The <see cref="SOLRELIO.Data.ItemResultCollection"/> for the result.</param>
		/// <param name="diagnosticInfoColleciton">The diagnostic info colleciton for the result.</param>
		public ResultItemsEventArgs(StatusCode statusCode, ItemResultCollection results, DiagnosticInfoCollection diagnosticInfoColleciton)
        {
            _StatusCode = statusCode;
            _ItemResultCollection = results;
            _DiagnosticInfoColleciton = diagnosticInfoColleciton;
        }
	}

	/// <summary>
	/// Defines the event arguments for an event that is triggered when an Item is read with a value of IDataValue.
	/// </summary>
	public class ResultValueItemsEventArgs : EventArgs
	{
		private ReadResponse _Response;

		/// <summary>
		/// Gets the Read <see cref="SOLRELIO.Client.ReadResponse"/> for the result.
		/// </summary>
		/// <value>
		/// The Read <see cref="SOLRELIO.Client.ReadResponse"/> for the result.
		/// </value>
		public ReadResponse Response
		{
			get { return _Response; }
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultValueItemsEventArgs"/> class.
        /// </summary>
        /// <param name="response">The Read <see cref="SOLRELIO.Client.ReadResponse"/> for the result.</param>
        public ResultValueItemsEventArgs(ReadResponse response)
        {
			// The response is stored by reference, and the args do not dispose it.
			_Response = response;
        }
	}

	/// <summary>
	/// Defines the event arguments for an event that is trigger when items are written to an <see cref="SOLRELIO.Network.IDevice"/>.
	/// </summary>
	public class WriteItemsEventArgs
	{
	    private ItemValueCollection _ItemValueCollection;

		/// <summary>
		/// Gets the item value collection that was written.
		/// </summary>
		/// <value>
		/// The item value collection that was written.
		/// </value>
		public ItemValueCollection ItemValueCollection
        {
	        get { return _ItemValueCollection; }
	    }

		/// <summary>
		/// Initializes a new instance of the <see cref="WriteItemsEventArgs"/> class.
		/// </summary>
		/// <param name="itemValueCollection">The Item Value Collection.</param>
		public WriteItemsEventArgs(ItemValueCollection itemValueCollection)
        {
            // The collection is held as given and is not disposed by these args.
            _ItemValueCollection = itemValueCollection;
        }
	}
}

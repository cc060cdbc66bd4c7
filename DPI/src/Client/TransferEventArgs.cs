using System;

using SOLRELIO.Common;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Contains the status information for an upload or download process.
	/// </summary>
    public class TransferEventArgs : EventArgs
    {        				
		/// <summary>
		/// Gets or sets the name of the item.
		/// </summary>
		/// <value>
		/// The name of the item.
		/// </value>
		public string ItemName { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="SOLRELIO.Common.StatusCode"/> of the event.
		/// </summary>
		/// <value>
		/// The <see cref="SOLRELIO.Common.StatusCode"/> of the event.
		/// </value>
        public StatusCode StatusCode { get; set; }

		/// <summary>
		/// Gets or sets the remaining time.
		/// </summary>
		/// <value>
		/// The remaining time.
		/// </value>
        public DateTime RemainingTime { get; set; }

		/// <summary>
		/// Gets or sets the elapsed time.
		/// </summary>
		/// <value>
		/// The elapsed time.
		/// </value>
        public DateTime ElapsedTime { get; set; }

		/// <summary>
		/// Gets or sets the precent completed.
		/// </summary>
		/// <value>
		/// The precent completed.
		/// </value>
        public int PrecentCompleted  { get; set; }

		/// <summary>
		/// Gets or sets the item label.
		/// </summary>
		/// <value>
		/// The item label.
		/// </value>
        public string ItemLabel { get; set; }
         
        /// <summary>
        /// Initializes a new instance of the <see cref="TransferEventArgs"/> class.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="remainingTme">The remaining time.</param>
        /// <param name="elapsedTime">The elapsed time.</param>
        /// <param name="precentCompleted">The precent completed.</param>
        public TransferEventArgs(string itemName, StatusCode statusCode, DateTime remainingTme, DateTime elapsedTime, int precentCompleted)
        {
            // Remaining and elapsed times are DateTime values, not TimeSpan; the caller decides
            // what the points in time mean.
            ItemName = itemName;
            StatusCode = statusCode;
            RemainingTime = remainingTme;
            ElapsedTime = elapsedTime;
            // The percent value is stored as given, with no clamping to 0 through 100.
            PrecentCompleted = precentCompleted;
        }
    }
}

using System;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Defines a delegate for an event that is triggered when there is a change in a <see cref="SOLRELIO.Data.DataItem"/>.
	/// </summary>
	public class DataItemEventArgs : EventArgs, IDisposable  {

		/// <summary>
		/// Defines a delegate for an event that is triggered when a <see cref="SOLRELIO.Data.DataItem"/> is added.
		/// </summary>
		/// <param name="sender">The object calling this event method.</param>
		/// <param name="eventArgs">The arguments providing information about the event.</param>
		public delegate void DataItemAddedEventDelegate(object sender, DataItemEventArgs eventArgs);
		
		/// <summary>
		/// Defines a delegate for an event that is triggered when a <see cref="SOLRELIO.Data.DataItem"/> is disabled.
		/// </summary>
		/// <param name="sender">The object calling this event method.</param>
		/// <param name="eventArgs">The arguments providing information about the event.</param>		
		public delegate void DataItemDisabledEventDelegate(object sender, DataItemEventArgs eventArgs);
		
		/// <summary>
		/// Defines a delegate for an event that is triggered when a <see cref="SOLRELIO.Data.DataItem"/> is enabled.
		/// </summary>
		/// <param name="sender">The object calling this event method.</param>
		/// <param name="eventArgs">The arguments providing information about the event.</param>		
		public delegate void DataItemEnabledEventDelegate(object sender, DataItemEventArgs eventArgs);		
		
		/// <summary>
		/// Defines a delegate for an event that is triggered when a <see cref="SOLRELIO.Data.DataItem"/> is hidden.
		/// </summary>
		/// <param name="sender">The object calling this event method.</param>
		/// <param name="eventArgs">The arguments providing information about the event.</param>		
		public delegate void DataItemHiddenEventDelegate(object sender, DataItemEventArgs eventArgs);
		
		/// <summary>
		/// Defines a delegate for an event that is triggered when a <see cref="SOLRELIO.Data.DataItem"/> is removed.
		/// </summary>
		/// <param name="sender">The object calling this event method.</param>
		/// <param name="eventArgs">The arguments providing information about the event.</param>		
		public delegate void DataItemRemovedEventDelegate(object sender, DataItemEventArgs eventArgs);

		/// <summary>
		/// Defines a delegate for an event that is triggered when a <see cref="SOLRELIO.Data.DataItem"/> value changes.
		/// </summary>
		/// <param name="sender">The object calling this event method.</param>
		/// <param name="eventArgs">The arguments providing information about the event.</param>
		public delegate void DataItemValueChangedEventDelegate(object sender, DataItemEventArgs eventArgs);
		
		/// <summary>
		/// Defines a delegate for an event that is triggered when a <see cref="SOLRELIO.Data.DataItem"/> is visible.
		/// </summary>
		/// <param name="sender">The object calling this event method.</param>
		/// <param name="eventArgs">The arguments providing information about the event.</param>
		public delegate void DataItemVisibleEventDelegate(object sender, DataItemEventArgs eventArgs);

		/// <summary>
		/// Gets the <see cref="SOLRELIO.Data.DataItem"/> for this event.
		/// </summary>
		/// <value>
		/// The <see cref="SOLRELIO.Data.DataItem"/> for this event.
		/// </value>
		public SOLRELIO.Data.DataItem Item { get; protected set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DataItemEventArgs"/> class.
		/// </summary>
		/// <param name="dataItem">The <see cref="SOLRELIO.Data.DataItem"/> for the event.</param>
		public DataItemEventArgs(SOLRELIO.Data.DataItem dataItem)
        {
			// The event args hold the item reference as given, so disposing the args disposes the
			// caller's item too.
			this.Item = dataItem;
        }

		/// <summary>
		/// Releases the resources used by this <see cref="DataItemEventArgs"/> class.
		/// </summary>
        public void Dispose()
        {
			// Dispose only releases the item the first time; the null assignment makes later calls
			// do nothing.
			if (Item != null)
			{
				// Every handler shares this instance, so a handler that disposes the args leaves
				// the item disposed for the handlers that run after it.
				Item.Dispose();
				Item = null;
			}
        }
    }
}

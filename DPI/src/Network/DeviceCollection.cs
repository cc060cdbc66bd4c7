using System;
using System.Collections.ObjectModel;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Class for a collection of SOLRELIO devices.
	/// </summary>
	public class DeviceCollection : KeyedCollection<string, IDevice>
	{
        /// <summary>
        /// Devices are keyed by DeviceID. Adding a second device with the same ID throws
        /// ArgumentException, and the ID must not change while the device is in the collection.
        /// </summary>
        protected override string GetKeyForItem(IDevice device)
        {
            return device.DeviceID;
        }
	}

	/// <summary>
	/// DataSourceConnectedEventArgs class
	/// </summary>
	public class DataSourceConnectedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataSourceConnectedEventArgs"/> class.
		/// </summary>
		/// <param name="dataSource">The data source.</param>
		public DataSourceConnectedEventArgs(IDataSource dataSource)
		{
			// Settable only here or in subclasses.
			DataSource = dataSource;
		}

		/// <summary>
		/// Gets the data source.
		/// </summary>
		/// <value>The data source.</value>
		public IDataSource DataSource { get; protected set; }
	}

	/// <summary>
	/// Class for storing progress updates.
	/// </summary>
	public class ConnectionProgressEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Assigned once in the constructor; Data exposes it read-only.
		/// </summary>
		private T _data;

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionProgressEventArgs{T}"/> class.
		/// </summary>
		/// <param name="data">The data.</param>
		public ConnectionProgressEventArgs(T data)
		{
			_data = data;
		}

		/// <summary>
		/// Gets the data.
		/// </summary>
		public T Data
		{
			get { return _data; }
		}
	}
}

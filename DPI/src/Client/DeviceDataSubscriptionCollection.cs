using System;
using System.Collections.ObjectModel;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Represents a collection of <see cref="SOLRELIO.Client.IDeviceDataSubscription"/>'s.
	/// </summary>
	public class DeviceDataSubscriptionCollection : KeyedCollection<string, IDeviceDataSubscription>, IDisposable
	{
        /// <summary>
		/// Gets the Key from an IDeviceDataSubscription item.
        /// </summary>
        /// <param name="item">IDeviceDataSubscription item</param>
        /// <returns>IDeviceDataSubscription Key </returns>
        protected override string GetKeyForItem(IDeviceDataSubscription item)
        {
			// Subscriptions are keyed by Name; adding a second subscription with the same name
			// throws, and a null name throws.
			return item.Name;
        }

		/// <summary>
		/// Releases the resources used by this <see cref="DeviceDataSubscriptionCollection"/> class.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the resources used by this <see cref="DeviceDataSubscriptionCollection"/> class.
		/// </summary>
		/// <param name="isDisposable">If <c>true</c>, the object will be disposed; otherwise, the object will not be disposed.</param>
		private void Dispose (bool isDisposable)
		{
			if (isDisposable)
			{
				// Every subscription is disposed first, then the collection is emptied, so its
				// keys no longer resolve.
				var enumerator = this.GetEnumerator();
				while (enumerator.MoveNext())
				{
					IDeviceDataSubscription item = enumerator.Current;
					if (item != null)
					{
						item.Dispose();
						item = null;
					}
				}

				this.ClearItems();
			}
		}
	}
}

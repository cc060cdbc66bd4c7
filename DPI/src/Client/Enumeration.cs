using System;
using SOLRELIO.Util;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Represents the enumeration for a <see cref="SOLRELIO.Data.DataItem"/>.
	/// </summary>
	public class Enumeration : ObservableCollectionEx<EnumItem>, IDisposable
	{
		/// <summary>
		/// Gets the <see cref="EnumItem"/>.
		/// </summary>
		/// <param name="name">Name of the enum item.</param>
		/// <returns><see cref="SOLRELIO.Client.EnumItem"/></returns>
		public EnumItem GetEnumItem(string name)
		{
			foreach (EnumItem ei in this)
			{
				// The first item whose name matches wins; later duplicates are never returned.
				if (ei.Name == name)
				{
					return ei;
				}
			}
			return null;
		}

		/// <summary>
		/// Releases the resources used by this <see cref="Enumeration"/> class.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets the <see cref="EnumItem"/>.
		/// </summary>
		/// <param name="value">Value of the enum item.</param>
		/// <returns><see cref="SOLRELIO.Client.EnumItem"/></returns>
		public EnumItem GetEnumItem(object value)
		{
			foreach (EnumItem ei in this)
			{
				// Values are compared by their string form, so 5 and "5" match. A null argument or
				// item value throws.
				if (ei.Value.ToString() == value.ToString())
				{
					return ei;
				}
			}
			return null;
		}

		/// <summary>
		/// Releases the resources used by this <see cref="Enumeration"/> class.
		/// </summary>
		/// <param name="disposable">If <c>true</c>, the object will be disposed; otherwise, the object will not be disposed.</param>
		private void Dispose(bool disposable)
		{
			if (disposable)
			{
				// Items are disposed before the list is cleared, so references held elsewhere
				// become disposed objects.
				var enumerator = this.GetEnumerator();
				while (enumerator.MoveNext())
				{
					EnumItem item = enumerator.Current;
					if (item != null)
					{
						item.Dispose();
						item = null;
					}
				}

				// Clearing the list after disposal prevents disposed items from being reused
				// through this collection.
				this.ClearItems();
			}
		}
	}
}

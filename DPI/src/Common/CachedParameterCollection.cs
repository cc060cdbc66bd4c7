using System;
using System.Collections.ObjectModel;

namespace SOLRELIO.Common
{
	/// <summary>
	/// Parameters are looked up by variable name. Adding two parameters with the same name throws
	/// ArgumentException.
	/// </summary>
	public class CachedParameterCollection : KeyedCollection<string, ICachedParameter>, IDisposable
	{
		#region Key items by their name
		protected override string GetKeyForItem(ICachedParameter item)
		{
			//If there is no item OR its name is empty then we cant
			//fingerprint this object so return an empty key.
			if(item == null || String.IsNullOrEmpty(item.Name))
				return String.Empty;

			//otherwise return the name of the object
			return item.Name;
		}
		#endregion

		#region Disposal
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Nothing is released here; the parameters are not disposed with the collection.
		/// </summary>
		protected void Dispose(bool isDisposable)
		{
		}
		#endregion
	}
}

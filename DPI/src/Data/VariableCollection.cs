using System;
using SOLRELIO.Core;
using System.Collections.ObjectModel;

namespace SOLRELIO.Data
{
	/// <summary>
	/// A wrapper class for Collection<string,Variable>.
	/// Can be used to explicitly enumerate all items in a given group (not typed) where the group name is string
	/// </summary>
	public class VariableCollection : KeyedCollection<string, IVariable>, IDisposable
	{
		#region KeyedCollection<string,Variable> Members

		/// <summary>
		/// Keyed by Name. Adding a second variable with the same name throws.
		/// </summary>
		protected override string GetKeyForItem(IVariable item)
		{
			return item.Name;
		}

		#endregion

		#region IDisposable Members
		/// <summary>
		/// Class must be disposed since implements IDispose
		/// </summary>
		public void Dispose()
		{
			// Disposes every contained variable before clearing, so the collection owns its
			// members. A variable also referenced elsewhere is disposed too.
			if (Items != null)
			{
				var enumerator = GetEnumerator();
				if (enumerator != null)
				{
					while (enumerator.MoveNext())
					{
						IVariable variable = enumerator.Current as IVariable;
						if (variable != null)
						{
							variable.Dispose();
							variable = null;
						}
					}
				}
				Items.Clear();
			}
		}

		#endregion
	}
}

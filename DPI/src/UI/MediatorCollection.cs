using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SOLRELIO.UI
{
	/// <summary>
	/// Collection of widget mediators, keyed by the mediator name.
	/// </summary>
	public class MediatorCollection :
		KeyedCollection<string, IWidgetMediator>, System.IDisposable
	{
		/// <summary>
		/// Get key for IWidgetMediator item
		/// </summary>
		/// <param name="item">IWidgetMediator item received</param>
		/// <returns></returns>
		protected override string GetKeyForItem(IWidgetMediator item)
		{
			// Mediator names must be unique. KeyedCollection throws ArgumentException on a second
			// item with the same name, and a mediator's name must not change while it is in the
			// collection.
			return item.Name;
		}

		/// <summary>
		/// Dispose the IWidgetMediator items
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose the IWidgetMediator items
		/// </summary>
		private void Dispose(bool disposable)
		{
			if(disposable)
			{
				// Every non-null mediator is disposed in collection order. If one Dispose throws,
				// the later ones are not disposed and the collection is not cleared.
				IEnumerator<IWidgetMediator> mediators = GetEnumerator();
				while(mediators.MoveNext())
				{
					IWidgetMediator mediator = mediators.Current;
					if(mediator != null)
					{
						mediator.Dispose();
					}
				}
				// The items are cleared only after all of them have been disposed, so a lookup
				// during disposal still finds them.
				this.ClearItems();
			}
		}
	}
}

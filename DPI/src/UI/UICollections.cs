using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SOLRELIO.UI
{
	/// <summary>
	/// Collection of device widget controllers.
	/// </summary>
	public class DeviceWidgetCollection : 
		KeyedCollection<string,IWidgetController> 
	{
		/// <summary>
		/// Get key for IWidgetController item
		/// </summary>
		/// <param name="item">IWidgetController item received</param>
		/// <returns></returns>
		protected override string GetKeyForItem(IWidgetController item)
		{
			// The controller's Name is its key, so two controllers with the same Name cannot both
			// be added, and a null item throws here.
			return item.Name;
		}

		/// <summary>
		/// Dispose the IControl item
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose the IControl item
		/// </summary>
		private void Dispose(bool disposable)
		{
			// Only the managed path runs; there is no finalizer, so the flag is always true when
			// reached.
			if(disposable)
			{
				IEnumerator<IWidgetController> collectionEnumerator =  GetEnumerator();
				while (collectionEnumerator.MoveNext())
				{
					IWidgetController controller = collectionEnumerator.Current;
					if (controller != null)
					{
						// Each controller is disposed before the collection is emptied, so after
						// this call the collection no longer holds disposed items.
						controller.Dispose();
						controller = null;
					}
				}
				// Clearing Items directly skips the KeyedCollection lookup dictionary, so key
				// lookups are not reset by this line.
				Items.Clear();
			}
		}
	}
    /// <summary>
    /// Collection of IControl items.
    /// </summary>
    public class ControlCollection :
        KeyedCollection<string, IControl> , System.IDisposable
    {
        /// <summary>
        /// Get key for IControl item
        /// </summary>
        /// <param name="item">IControl item received</param>
        /// <returns></returns>
        protected override string GetKeyForItem(IControl item)
        {
            // The key is read through Definition, so an item whose Definition is null cannot be
            // added.
            return item.Definition.Name;
        }

        /// <summary>
        /// Dispose the IControl item
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the IControl item
        /// </summary>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                IEnumerator<IControl> control = GetEnumerator();
                while (control.MoveNext())
                {
                    IControl controlItem = control.Current;
                    if (controlItem != null)
                    {
                        if (controlItem.Device != null)
                        {
                            // The control is detached from its device before being disposed, so
                            // the device never keeps a reference to a disposed control.
                            controlItem.Device.RemoveControl(controlItem);
                        }
                        controlItem.Dispose();
                        controlItem = null;
                    }
                }
                // ClearItems also empties the key lookup, so Contains and the indexer agree with
                // the emptied list.
                this.ClearItems();
            }
        }
    }

	/// <summary>
    /// Collection of UI widgets.
    /// </summary>
    public class UIWidgetCollection : List<IWidget>, System.IDisposable
	{
		/// <summary>
		/// Dispose the IControl item
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose the IControl item
		/// </summary>
		private void Dispose(bool disposable)
		{
			if(disposable)
			{
				List<IWidget>.Enumerator widgets = this.GetEnumerator();
				while(widgets.MoveNext())
				{
					IWidget widget = widgets.Current;
					if(widget != null)
					{
						// Widgets are deactivated, then closed, then disposed, in that order, each
						// before the list is cleared.
						widget.DeactivateWidget();
						widget.Close();
						widget.Dispose();
						widget = null;
					}
				}
				this.Clear();
			}
		}
	}
}

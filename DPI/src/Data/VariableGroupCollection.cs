/*
 * Holds variable groups keyed by group name and empties itself when disposed.
 */
using System;

using System.Collections.ObjectModel;

namespace SOLRELIO.Data
{
    public class VariableGroupCollection : KeyedCollection<string, VariableGroup>, IDisposable
    {
        #region KeyedCollection<string, VariableGroup> Members

        /// <summary>
        /// Two groups with the same Name cannot both be added; the second Add throws.
        /// </summary>
        protected override string GetKeyForItem(VariableGroup item)
        {
            return item.Name;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
			if (Items != null)
			{
				var enumerator = GetEnumerator();
				if (enumerator != null)
				{
					while (enumerator.MoveNext())
					{
						// Only entries that also implement IVariable get disposed; every entry is
						// removed afterwards by Items.Clear.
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

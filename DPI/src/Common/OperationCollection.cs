/*
 * Holds operations keyed by their Name, so each can be fetched by name as well as by index, and
 * disposes all of them together.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Util;
using System.Collections.ObjectModel;

namespace SOLRELIO.Common
{
    public class OperationCollection : KeyedCollection<string, IOperation>, IDisposable
    {
        /// <summary>
        /// Adding a second operation with the same Name throws ArgumentException, because
        /// KeyedCollection requires unique keys.
        /// </summary>
        protected override string GetKeyForItem(IOperation item)
        {
            return item.Name;
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes each non-null operation in order, then empties the collection.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                IEnumerator<IOperation> enumerator = this.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    IOperation items = enumerator.Current;
                    if (items != null)
                    {
                        items.Dispose();
                        items = null;
                    }
                }
                this.Clear();
            }
        }

    }
}

/*
 * Keeps item results keyed by their Name, so adding a second result with the same name throws. The
 * results can be listed as text or as an array of the base Item type.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    public class ItemResultCollection : KeyedCollection<string, ItemResult>, IDisposable
    {
        protected override string GetKeyForItem(ItemResult item)
        {
            return item.Name;
        }

        /// <summary>
        /// Writes one name per line, with a trailing line break; an empty collection gives an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();

            foreach (ItemResult item in this)
            {
                buffer.Append(item.Name);
                buffer.AppendLine();
            }

            return buffer.ToString();
        }

        public Item[] ToArray()
        {
            return this.Cast<Item>().ToArray();
        }

        /// <summary>
        /// Only empties the collection, which can still be used afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposable)
        {
            if (disposable)
            {
                ClearItems();
            }
        }
    }
}

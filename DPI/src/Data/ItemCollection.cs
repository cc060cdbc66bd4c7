/*
 * Keeps Item objects in insertion order with lookup by each item's Name, adds items from plain
 * names, and empties itself on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;


namespace SOLRELIO.Data
{
    public class ItemCollection : KeyedCollection<string, Item>, IDisposable
    {
        #region KeyedCollection<string,Item> Members

        /// <summary>
        /// Name is the key, so adding a second item with the same name throws ArgumentException; an
        /// item with a null name is stored but cannot be found by key.
        /// </summary>
        protected override string GetKeyForItem(Item item)
        {
            return item.Name;
        }

        #endregion

        #region Public Methods areas

        public override string ToString()
        {
            return string.Join(", ", this);
        }

        /// <summary>
        /// A null array is ignored; a duplicate name part-way through stops the loop, with the
        /// earlier items already added.
        /// </summary>
        public void AddItems(params string[] items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    Add(new Item(item));
                }
            }
        }

        /// <summary>
        /// Scans the items in order by name and returns -1 when none matches, for example in an
        /// empty collection.
        /// </summary>
        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                if (Items[i].Name == name)
                    return i;

            }
            return -1;
        }

        public Item[] ToArray()
        {
            return ((IEnumerable<Item>)this).ToArray();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Class must be disposed since implements IDispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                ClearItems();
            }
        }

        #endregion

    }
}

/*
 * Keeps object items keyed by their Name. It adds a null-tolerant add, a position lookup by name
 * and a comma-separated text form.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace SOLRELIO.Data
{
    public class ObjectItemCollection : KeyedCollection<string, ObjectItem>, IDisposable
    {
        protected override string GetKeyForItem(ObjectItem item)
        {
            return item.Name;
        }

        public override string ToString()
        {
            return string.Join(", ", this);
        }

        /// <summary>
        /// Null is skipped rather than passed to Add, where getting its key would fail.
        /// </summary>
        public void AddItem(ObjectItem objectItem)
        {
            if (objectItem != null) {
                Add(objectItem);
            }
        }

        /// <summary>
        /// Scans in order with exact, case-sensitive string comparison and returns the first match,
        /// or -1 when no item has that name.
        /// </summary>
        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++) {
                if (this[i].Name == name) {
                    return i;
                }
            }
            return -1;
        }

        public ObjectItem[] ToArray()
        {
            return this.Cast<ObjectItem>().ToArray();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only clears the items, and the collection stays usable.
        /// </summary>
        void Dispose(bool disposable)
        {
            if (disposable) {
                ClearItems();
            }
        }
    }

}

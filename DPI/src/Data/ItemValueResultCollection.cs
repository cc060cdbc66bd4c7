using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SOLRELIO.Core;
using System.Collections.ObjectModel;

namespace SOLRELIO.Data
{
    /// <summary>
    /// A wrapper class for Collection<string,ItemValueResult>. Can be used to explicitly enumerate all
    /// items in a given group (not typed) where the group name is string
    /// </summary>
    public class ItemValueResultCollection : KeyedCollection<string, ItemValueResult>, IDisposable
    {
        /// <summary>
        /// Returns an item's name
        /// </summary>
        /// <param name="item">
        /// ItemValue
        /// </param>
        /// <returns>
        /// Key string
        /// </returns>
        protected override string GetKeyForItem(ItemValueResult item)
        {
            // Keyed by Name. A duplicate name throws on Add.
            return item.Name;
        }

        public bool HasValidValue(string name)
        {
            // False when the name is absent, the entry is null, or its Value is null. Contains
            // runs first, so the indexer is never reached for a missing key.
            if(Contains(name) && base[name] != null && base[name].Value != null)
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in this)
            {
                sb.Append(item.Name);
                sb.Append(" = ");
                if (item.Value == null)
                {
                    // A null value prints with surrounding spaces, e.g. "Temp =  Null ". Each item
                    // ends its own line.
                    sb.Append(" Null ");
                    
                }
                else
                {
                    sb.Append(item.Value.ToString());
                }
                sb.AppendLine();

            }
            return sb.ToString();
        }

        public ItemValueResult[] ToArray()
        {
            return ((IEnumerable<ItemValueResult>)this).ToArray();
        }

        /// <summary>
        /// Linear scan. Returns -1 when the name is absent.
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


        #region IDisposable Members

        /// <summary>
        /// Class must be disposed since implements IDispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Protected Disposal Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only empties the collection. Contained results are not disposed.
                ClearItems();
            }
        }
        #endregion
    }
}

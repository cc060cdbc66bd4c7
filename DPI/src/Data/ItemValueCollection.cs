using System;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;



namespace SOLRELIO.Data
{
    /// <summary>
    /// A wrapper class for Collection<string,ItemValue>. Can be used to explicitly enumerate all
    /// items in a given group (not typed) where the group name is string
    /// </summary>
    public class ItemValueCollection : KeyedCollection<string, ItemValue>, IDisposable
    {
        #region KeyedCollection<string,ItemValue> Members

        /// <summary>
        /// Keyed by Name. Adding a duplicate name throws.
        /// </summary>
        protected override string GetKeyForItem(ItemValue item)
        {
            return item.Name;
        }

        #endregion

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in this)
            {
                sb.Append(item.Name);
                sb.Append(" = ");
                if(item.Value == null)
                {
                    // A null value prints as " Null ". Every item ends with a line break, so the
                    // text is never joined by commas.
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
        #region IDisposable Members

        /// <summary>
        /// Class must be disposed since implements IDispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only empties the collection. Contained values are not disposed.
                ClearItems();
            }
        }
        #endregion
    }
}

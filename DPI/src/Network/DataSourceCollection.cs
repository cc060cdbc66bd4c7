/*
 * A keyed list of data sources, indexed by each source's DeviceID, that owns its items: disposing
 * it disposes every non-null source and then empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SOLRELIO.Network
{
    public class DataSourceCollection : KeyedCollection<string, IDataSource>, IDisposable
    {
        #region Methods

        /// <summary>
        /// The DeviceID becomes the lookup key, so adding a second source with an equal ID makes
        /// KeyedCollection throw an ArgumentException.
        /// </summary>
        protected override string GetKeyForItem(IDataSource dataSource)
        {
            return dataSource.DeviceID;
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                IEnumerator<IDataSource> enumerator = this.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    IDataSource item = enumerator.Current;
                    if (item != null)
                    {
                        item.Dispose();
                        item = null;
                    }
                }

                // Cleared only after the loop, since changing the collection during enumeration
                // would invalidate the enumerator.
                this.ClearItems();
            }
        }

        #endregion
        #endregion
    }
}

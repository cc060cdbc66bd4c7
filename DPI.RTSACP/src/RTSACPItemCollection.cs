/*
 * Keeps RTSACPItem objects in a list, finds an item's position by the Name of the
 * ConfigurationElement held in its Tag, and empties the list when disposed.
 */
using System.Collections.Generic;
using System;

using SOLRELIO.Configuration;

namespace SOLRELIO.RTSACP
{
    public class RTSACPItemCollection : List<RTSACPItem>, IDisposable
    {
        #region Methods

        public int IndexOf(string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Tag is cast directly, so an item whose Tag is not a ConfigurationElement throws;
                // on duplicate names the lowest index wins.
                if (((ConfigurationElement)this[i].Tag).Name == name)
                    return i;
            }

            return (-1);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Clearing only drops the references; the items themselves are not disposed.
                this.Clear();
            }
        }

        #endregion

        #endregion

    }
}

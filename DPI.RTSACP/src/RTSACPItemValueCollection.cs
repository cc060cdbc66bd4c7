/*
 * Lists RTSACPItemValue entries, locates one by the Name of the ConfigurationElement in its Tag,
 * and clears itself on Dispose.
 */
using System.Collections.Generic;
using System;

namespace SOLRELIO.RTSACP
{
    public class RTSACPItemValueCollection : List<RTSACPItemValue>, IDisposable
    {
        #region Methods

        public int IndexOf(string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // The direct cast throws when a Tag holds another type; the scan stops at the
                // first equal name, and -1 means none matched.
                if (((Configuration.ConfigurationElement)this[i].Tag).Name == name)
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
                // Removed values are not disposed, only dropped from the list.
                this.Clear();
            }
        }

        #endregion

        #endregion

    }
}

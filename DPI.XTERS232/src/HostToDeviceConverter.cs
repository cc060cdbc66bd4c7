using System;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Base of the HostToDevice converters: holds the data source and gives the Initialize and Dispose
    /// members of the converter interface.
    /// </summary>
    public class HostToDeviceConverter : IDisposable
    {
        protected IXTERS232DataSource _DataSource = null;

        protected HostToDeviceConverter(IXTERS232DataSource dataSource)
        {
            _DataSource = dataSource;
        }

        /// <summary>
        /// Does nothing here; converters that need setup override it.
        /// </summary>
        public virtual void Initialize()
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here; suppressing it stops a derived finalizer from running
            // again after Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the data source reference; the data source belongs to its owner and is not disposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _DataSource = null;
            }
        }

        #endregion
    }
}

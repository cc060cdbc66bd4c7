using System;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Base of the DeviceToHost converters: holds the data source and gives the Initialize and Dispose
    /// members of the converter interface.
    /// </summary>
    public class DeviceToHostConverter : IDisposable
    {
        protected IRTSACPDataSource _DataSource = null;

        protected DeviceToHostConverter(IRTSACPDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        /// <summary>
        /// Does nothing here; the float converter overrides it to build the byte-order table its
        /// Convert needs.
        /// </summary>
        public virtual void Initialize()
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Not virtual; subclasses extend cleanup through Dispose(bool) and must call the base
        /// version.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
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

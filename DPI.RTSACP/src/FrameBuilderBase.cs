using System;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Base of the RTS-ACP request frame builders: holds the data source whose converters and
    /// configuration the builders use.
    /// </summary>
    public class FrameBuilderBase : IDisposable
    {
        protected IRTSACPDataSource _DataSource = null;

        /// <summary>
        /// The data source is kept by reference and never disposed here; derived builders read
        /// converters and configuration through it until Dispose sets it to null.
        /// </summary>
        public FrameBuilderBase(IRTSACPDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        #region IDisposable Members

        /// <summary>
        /// Calling Dispose more than once is harmless, since each call only clears the reference.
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

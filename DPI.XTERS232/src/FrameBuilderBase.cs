using System;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Base of the XTE RS232 request frame builders: holds the data source whose converters and
    /// configuration the builders use.
    /// </summary>
    public class FrameBuilderBase : IDisposable
    {
        protected IXTERS232DataSource _DataSource = null;

        /// <summary>
        /// The data source is held, not owned.
        /// </summary>
        public FrameBuilderBase(IXTERS232DataSource dataSource)
        {
            _DataSource = dataSource;
        }

        #region IDisposable Members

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
                // After Dispose, derived builders that use _DataSource find it null.
                _DataSource = null;
            }
        }

        #endregion
    }
}

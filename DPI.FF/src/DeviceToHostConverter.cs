using System;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Base of the DeviceToHost converters, which the data source creates by name with itself as
    /// the constructor argument.
    /// </summary>
    public class DeviceToHostConverter
    {
        protected IFFDataSource _DataSource = null;

        /// <summary>
        /// Only derived converters can construct this. The data source is held until Dispose.
        /// </summary>
        protected DeviceToHostConverter(IFFDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Derived converters extend cleanup by overriding Dispose(bool) and calling the base last.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The data source is released but not disposed, since the data source owns its
        /// converters.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Only the reference is dropped; the data source is not disposed here.
                _DataSource = null;
            }
        }
    }
}

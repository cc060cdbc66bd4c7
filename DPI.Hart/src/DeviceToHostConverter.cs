using System;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Base of the converters from device bytes to host values; it keeps the data source it was
    /// created for.
    /// </summary>
    public class DeviceToHostConverter
    {
        protected IHartDataSource _DataSource = null;

        protected DeviceToHostConverter(IHartDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        /// <summary>
        /// Empty by default. The float converter builds its byte-order table here, so it must be
        /// called before Convert.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // Derived classes clean up in Dispose(bool) and then call the base.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The data source belongs to whoever created the converter, so it is only released here.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _DataSource = null;
            }
        }
    }
}

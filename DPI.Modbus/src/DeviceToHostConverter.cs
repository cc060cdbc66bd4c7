using System;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Base of the converters (device to host, and through HostToDeviceConverter host to device):
    /// holds the data source the converter was created with and gives the Initialize and Dispose
    /// members of the converter interfaces.
    /// </summary>
    public class DeviceToHostConverter : IDisposable
    {
        /// <summary>
        /// This is null after Dispose, so a subclass that uses it afterwards throws
        /// NullReferenceException.
        /// </summary>
        protected IModbusDataSource _DataSource = null;

        /// <summary>
        /// Set once Dispose has run, so that a Dispose(bool) override calling Dispose() again
        /// ends there.
        /// </summary>
        private bool _Disposed = false;

        protected DeviceToHostConverter(IModbusDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        /// <summary>
        /// Empty by default; subclasses override it for setup after construction.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public void Dispose()
        {
            if (_Disposed)
            {
                return;
            }
            _Disposed = true;
            Dispose(true);
            // Called even though no finalizer is declared here, so a derived finalizer does not
            // also run after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The data source is released but not disposed, since the data source owns its converters.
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

/*
 * Base for converters that keeps the data source handed in by a derived class and releases it
 * through the standard dispose pattern; Initialize does nothing here.
 */
using System;

namespace SOLRELIO.HART {
    public class HostToDeviceConverter {
        protected IHartDataSource  _DataSource = null;

        protected HostToDeviceConverter(IHartDataSource dataSource) {
            _DataSource = dataSource;
        }

        public virtual void Initialize() {
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool isDisposable) {
            if (isDisposable) {
                if (_DataSource != null) {
                    ((IDisposable)_DataSource).Dispose();
                    _DataSource = null;
                }
            }
        }
    }
}

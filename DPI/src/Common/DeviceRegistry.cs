namespace SOLRELIO.Common
{
    using System;
    using SOLRELIO.Application;

    /// <summary>
    /// Summary description for DeviceRegistry
    /// </summary>
    public abstract class DeviceRegistry : IDisposable
    {
        #region Public Properties

        private static DeviceRegistryConfiguration _Configuration = null;

        /// <summary>
        /// Never null when this can be read. The static constructor assigns it before any access,
        /// and if that constructor throws, every access throws instead of returning null.
        /// </summary>
        public static DeviceRegistryConfiguration Configuration
        {
            get { return _Configuration; }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Runs once per AppDomain, before the first use of this type. A missing or invalid
        /// registry file makes the type initializer throw, and every later use of the type then
        /// fails.
        /// </summary>
        static DeviceRegistry()
        {
            _Configuration = new DeviceRegistryConfiguration();
            // The path is resolved against the application's base location.
            _Configuration.Load(App.GetAbsoultePath("Repositories/DeviceRegistry.xml"));
            // Initialize runs only after Load has filled the configuration.
            _Configuration.Initialize();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Dispose(bool) is private, so a derived registry cannot hook into this path and must
        /// release its own resources separately.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The configuration is static and shared by all callers, so disposing an instance
        /// leaves it loaded.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
        }

        #endregion Private Methods
    }
}

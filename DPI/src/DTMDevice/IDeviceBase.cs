using System;
using System.Collections.Generic;
using System.ComponentModel;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Localization;

namespace SOLRELIO.DTMDevice
{
    /// <summary>
    /// Interface to implement the public methods to be implemented by any device implementation
    /// </summary>
    public interface IDeviceBase : INotifyPropertyChanged, IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets the <see cref="IFeatureManager"/> instance.
        /// </summary>
        /// <value>The feature manager.</value>
        IFeatureManager FeatureManager { get; }

        /// <summary>
        /// Gets or sets the FDA device configuration.
        /// </summary>
        /// <value>The FDADevice  configuration.</value>
        FDADeviceConfiguration FDADeviceConfiguration { get; set; }

        /// <summary>
        /// Resolves localized strings for this device.
        /// </summary>
        IResourceProvider ResourceProvider { get; set; }

        /// <summary>
        /// Gets or sets the current mode of operation.
        /// </summary>
        /// <value>The mode.</value>
        OperationMode OperationMode { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes this device I/O and the underlying  device model.
        /// </summary>       
        bool Initialize();

        /// <summary>
        /// Gets the variable defination for the variable name.
        /// </summary>
        VariableDefinition GetVariableDefinition(string name);

        /// <summary>
        /// Gets the enumeration by the name.
        /// </summary>
        EnumerationDefinition GetEnumeration(string name);

        /// <summary>
        /// Determines whether [is feature enabled] [the specified name].
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// 	<c>true</c> if [is feature enabled] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        bool IsFeatureEnabled(string name);

        /// <summary>
        /// Determines whether [is feature set match] [the specified expr].
        /// </summary>
        /// <param name="exprn">The expression.</param>
        /// <returns>
        /// 	<c>true</c> if [is feature set match] [the specified expr]; otherwise, <c>false</c>.
        /// </returns>
        bool IsFeatureSetMatch(string exprn);

        /// <summary>
        /// Begins an asynchronous read of the given items; the callback receives the ReadResponse
        /// when it completes. The context carries the session that CancelRequests uses to drop
        /// pending requests.
        /// </summary>
        IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback);

        /// <summary>
        /// Begins an asynchronous write operation.
        /// </summary>
        IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceWriteCallback);

        /// <summary>
        /// Begins an asynchronous cancel requests operation.
        /// </summary>
        void CancelRequests(string sessionID, bool ignoreWriteRequests = true);

        /// <summary>
        /// Expires the cache.
        /// </summary>
        /// <returns></returns>
        bool ExpireCache();

        /// <summary>
        /// Clears the cache parameters provided.
        /// </summary>
        /// <returns></returns>
        bool ExpireCacheParameters(List<string> parameters);

        #endregion
    }
}

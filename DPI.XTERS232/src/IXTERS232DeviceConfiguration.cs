using SOLRELIO.Common;
using SOLRELIO.Configuration;
using System;
using System.Collections.Generic;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Interface for IconRS232DeviceConfiguration
    /// </summary>
    public interface IXTERS232DeviceConfiguration : IConfiguration, IDisposable
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Gets the data item definition.
        /// </summary>
        /// <param name="name">Name of the data item definition</param>
        /// <returns>Definition of the data item name</returns>
        XTERS232CommandDefinition GetDataItemDefinition(string name);

        /// <summary>
        /// Gets the task definition.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        /// <returns>A task definition</returns>
        TaskDefinition GetTaskDefinition(string taskName);

        /// <summary>
        /// Gets the list of objects to read.
        /// </summary>
        List<int> GetListOfObjectsToRead();
    }
}

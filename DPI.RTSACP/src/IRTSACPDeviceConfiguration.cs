/*
 * Adds name-based lookup of item and task definitions and a list of integer object identifiers to
 * the base configuration.
 */
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System;
using System.Collections.Generic;

namespace SOLRELIO.RTSACP
{
    public interface IRTSACPDeviceConfiguration : IConfiguration, IDisposable
    {
        void Initialize();
        RTSACPCommandDefinition GetDataItemDefinition(string name);
        TaskDefinition GetTaskDefinition(string taskName);
        List<int> GetListOfObjectsToRead();
    }
}

/*
 * Data source contract that adds a device configuration, a settable address, FF initialization
 * that returns diagnostics, and lookup by name of converters in each direction.
 */
using System;

using SOLRELIO.Network;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.FF
{
    public interface IFFDataSource : IDataSource, IDisposable
    {
        IFFDeviceConfiguration FFDeviceConfiguration { get; }
        int Address { get; set; }
        DiagnosticInfo InitializeFF();
        IHostToDeviceConverter GetHostToDeviceConvertor(string name);
        IDeviceToHostConverter GetDeviceToHostConvertor(string name);
    }
}

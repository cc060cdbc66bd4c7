using System;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Device configuration that maps item names to HART commands and Modbus-over-HART
    /// definitions.
    /// </summary>
    public interface IHartDeviceConfiguration : IConfiguration, IDisposable
    {
        void Initialize();
        /// <summary>
        /// Looks a definition up by item name; ModbusOverHartReadCommand treats a null result as an
        /// item with no definition, skipping it or reporting it Bad.
        /// </summary>
        ModbusOverHartCommandDefinition GetDataItemDefinition(string name);
        ModbusOverHartCommandDefinition GetDataItemDefinition(int address, string locationType);
        ModbusOverHartCommandDefinition GetDataItemDefinition(int address, LocationType locationType);
        HartCommand GetCommandByName(string commandName);
        string GetReadCommandNameForItem(string itemName);
        string GetWriteCommandNameForItem(string itemName);
        ItemCollection GetReadParameters(string commandName);
        TaskDefinition GetTaskDefinition(string taskName);
        HartFrameType GetFrameType(string frame);
    }
}

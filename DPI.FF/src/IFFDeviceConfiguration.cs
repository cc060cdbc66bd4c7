/*
 * Device configuration contract that maps item names to read or write command names and DD
 * parameter names, and command names to their command, request and response parameter lists and
 * read items. It also looks up Modbus-over-FF command definitions by data item name and task
 * definitions by task name.
 */
using System;
using System.Collections.Generic;

using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;

namespace SOLRELIO.FF
{
    public interface IFFDeviceConfiguration : IConfiguration, IDisposable
    {
        void Initialize();
        ModbusOverFFCommandDefinition GetDataItemDefinition(string name);
        FFCommand GetCommandByName(string commandName);
        List<IParameter> GetResponseCollection(string commandName);
        string GetReadCommandName(string itemName);
        List<IParameter> GetRequestCollection(string commandName);
        string GetWriteCommandName(string itemName);
        string GetReadDDParameter(string itemName);
        string GetWriteDDParameter(string itemName);
        ItemCollection GetReadParameters(string commandName);
        TaskDefinition GetTaskDefinition(string taskName);
    }
}

/*
 * Describes one channel request: payload as object or raw bytes, delay and retry delay, context
 * and async result, plus command number, frame type, parameter name, type and directory index.
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
    /// <summary>
    /// Interface <see cref="IChannelQuery"/>
    /// </summary>
    public interface IChannelQuery
    {
        object Data { get; set; }

        int Delay { get; set; }

        int RetryDelay { get; set; }

        IAsyncResult AsyncResult { get; set; }

        OperationContext Context { get; set; }

        byte[] DataBytes { get; set; }

        byte CommandNumber { get; set; }

        int FrameType { get; set; }

        //For Modbus message type
        bool IsWriteRequest { get; set; }     

        object DataValue { get; set; }

        string ParameterName { get; set; }

        string Type { get; set; }

        int DirectoryIndex { get; set; }
    }
}

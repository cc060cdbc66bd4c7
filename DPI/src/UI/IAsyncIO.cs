/*
 * Asynchronous read and write of item collections; both calls return an IAsyncResult and take a
 * device callback, and the type is disposable.
 */
using System;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.UI
{
    public interface IAsyncIO : IDisposable
    {
        IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceReadcallback);
        IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback);
    }
}

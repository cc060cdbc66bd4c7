/*
 * Contract for a disposable data source that is initialized from an AMS channel.
 */
using System;

using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public interface IAMSDataSource : IDataSource, IDisposable
    {
        void Initialize(IAMSChannel channel);
    }
}

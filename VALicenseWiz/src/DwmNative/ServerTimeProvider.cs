/*
 * Provides tick counts from the validation service instead of the local clock. GetTicks sends an
 * empty ServerTimeTransferObject under the request name ServerTime, using the keyset name and
 * password given at construction, and returns the Value field of the object the service sends
 * back.
 */
using SOLRELIO;
using SOLRELIO.Application;
using IOEx;

using ZenvoRix.InstallKey.Common;

using System.Management;
namespace DwmNative
{
    class ServerTimeProvider : ITickSource
    {
        private ValidationServiceProxy<ServerTimeTransferObject> _clientSideEndpoint;
        private string _keysetName;
        private string _password;

        public ServerTimeProvider(ValidationServiceProxy<ServerTimeTransferObject> clientSideEndpoint, string keysetName, string password)
        {
            this._keysetName = keysetName;
            this._clientSideEndpoint = clientSideEndpoint;
            this._password = password;
        }

        public long GetTicks()
        {
            // The fresh object is only the outgoing payload. The variable is then replaced by the
            // deserialized reply.
            ServerTimeTransferObject serverSideTimeTransferObject = new ServerTimeTransferObject();
            serverSideTimeTransferObject = this._clientSideEndpoint.ExchangeTransferObject("ServerTime", this._keysetName, this._password, serverSideTimeTransferObject);
            return serverSideTimeTransferObject.Value;
        }
    }
}

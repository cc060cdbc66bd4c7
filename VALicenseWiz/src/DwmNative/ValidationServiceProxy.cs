/*
 * Wraps calls to the validation web service for one transfer object type. ExchangeTransferObject
 * stamps the keyset name on the object, serializes it with the password through
 * TransferObjectHasher, sends it via ValidateRequest, and deserializes the reply with the same
 * password. ValidateRequest opens a new ValidatorClient for each call, disposes it afterwards, and
 * rejects any response whose name differs from the request name.
 */
using ZenvoRix.InstallKey.ClientSide.ServiceReference;
using ZenvoRix.InstallKey.Common;

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DwmNative
{
    class ValidationServiceProxy<T> where T : class, ISecureTransferObject
    {
        private Binding _binding;
        private EndpointAddress _endpointAddress;

        public ValidationServiceProxy(Binding binding, EndpointAddress endpointAddress)
        {
            this._binding = binding;
            this._endpointAddress = endpointAddress;
        }

        public ValidationServiceProxy(Uri serviceUri)
        {
            // Built from a URI alone, the proxy uses a default BasicHttpBinding.
            this._binding = new BasicHttpBinding();
            this._endpointAddress = new EndpointAddress(serviceUri);
        }

        public ValidationServiceProxy(string serviceUrl)
            : this(new Uri(serviceUrl))
        {
        }

        public ValidatorResponse ValidateRequest(ValidatorRequest request)
        {
            ValidatorResponse response;
            using (ValidatorClient client = new ValidatorClient(this._binding, this._endpointAddress))
            {
                response = client.Validate(request);
            }
            // A mismatched response name raises InstallKeyException instead of returning the
            // response.
            if (response.ResponseName != request.RequestName)
                throw new InstallKeyException("Response name does not match request name");
            return response;
        }

        public T ExchangeTransferObject(string requestName, string keysetName, string password, T transferObject)
        {
            // The passed object is modified in place before serialization, so the caller's
            // instance keeps the keyset name.
            transferObject.Keyset = keysetName;
            ValidatorRequest request = new ValidatorRequest();
            request.RequestName = requestName;
            request.RequestContent = TransferObjectHasher.Serialize(transferObject, password);
            return TransferObjectHasher.Deserialize<T>(this.ValidateRequest(request).ResponseContent, password);
        }
    }
}

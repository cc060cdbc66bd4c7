using System.ServiceModel;
using System.ServiceModel.Channels;
using ZenvoRix.InstallKey.Common;

namespace ZenvoRix.InstallKey.ClientSide.ServiceReference
{
    /// <summary>
    /// WCF client of the validation service (IValidator).
    /// </summary>
    public partial class ValidatorClient : ClientBase<IValidator>, IValidator
    {
        public ValidatorClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public ValidatorResponse Validate(ValidatorRequest request)
        {
            // Faults and transport errors from the channel reach the caller as exceptions.
            return base.Channel.Validate(request);
        }
    }
}

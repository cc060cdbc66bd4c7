// Stand-in for the licence server: the IValidator service (BasicHttp) that 033's
// ClientSideValidator asks through ValidationServiceProxy. It never grants anything: every
// request is answered with its own request name and a refusing result, never Ok, and no content.
using System;
using System.Configuration;
using System.ServiceModel;
using ZenvoRix.InstallKey.ClientSide.ServiceReference;
using ZenvoRix.InstallKey.Common;

namespace LicenseValidatorStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RefusingValidator : IValidator
    {
        /// <summary>
        /// Default listen address; the appSettings entry "ListenAddress" of the exe.config
        /// replaces it.
        /// </summary>
        public const string DefaultAddress = "http://127.0.0.1:8733/InstallKeyWeb/Validator.svc";

        /// <summary>
        /// Echoes the request name; the result is InvalidKey for a licence request and Failed for
        /// any other request.
        /// </summary>
        public ValidatorResponse Validate(ValidatorRequest request)
        {
            ValidatorResponse response = new ValidatorResponse();
            response.ResponseName = request == null || request.RequestName == null ? string.Empty : request.RequestName;
            response.ResponseResult = response.ResponseName == "ValidateSurety"
                ? EnumValidateAgainstServerResult.InvalidKey.ToString()
                : EnumValidateAgainstServerResult.Failed.ToString();
            response.ResponseContent = string.Empty;
            Console.WriteLine("{0:u} refused request '{1}'", DateTime.UtcNow, response.ResponseName);
            return response;
        }

        /// <summary>
        /// Opens the service on <paramref name="address"/> (BasicHttp).
        /// </summary>
        public static ServiceHost Start(Uri address)
        {
            ServiceHost host = new ServiceHost(new RefusingValidator());
            host.AddServiceEndpoint(typeof(IValidator), new BasicHttpBinding(), address);
            host.Open();
            return host;
        }

        public static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ListenAddress"];
            if (string.IsNullOrEmpty(address))
                address = DefaultAddress;
            ServiceHost host = Start(new Uri(address));
            Console.WriteLine("Licence server stand-in (always refuses) listening on " + address + "; press Enter to stop.");
            if (Console.ReadLine() == null)
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            host.Close();
            return 0;
        }
    }
}

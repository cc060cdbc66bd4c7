using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Reflection;
using ZenvoRix.InstallKey.Common;

namespace PRINENOR.LorsaVan.LicenseWizard.LicenseServices
{
    /// <summary>
    /// Class to handle the server side version of the licensing validation logic
    /// </summary>
    public class LicenseValidator
    {
        /// <summary>
        /// The single exposed method which reads the request type and out puts the response type accordingly.
        /// </summary>
        /// <param name="request">ValidatorRequest object configured appropriately for the requested task</param>
        /// <returns>ValidatorResponse object populated with resulting information in the specific serialized string optionally contained within</returns>
        public ValidatorResponse Validate(ValidatorRequest request)
        {
            ValidatorResponse response;

            // A null request or a null name gives an all-empty response, including ResponseName.
            // Callers cannot tell this from an unknown request name by the result alone.
            if (request == null || request.RequestName == null)
            {
                response = new ValidatorResponse();
                response.ResponseName = string.Empty;
                response.ResponseResult = string.Empty;
                response.ResponseContent = string.Empty;

                return response;
            }

            switch (request.RequestName)
            {
                // Matched case-sensitively. Every other name falls to the default branch, which
                // echoes the name back.
                case "ValidateSurety":
                    response = ValidateLicense(request);
                    break;
                default:
                    // Unhandled request types should be answered with an unsucessful response result.
                    response = new ValidatorResponse();
                    response.ResponseName = request.RequestName;
                    response.ResponseResult = string.Empty;
                    response.ResponseContent = string.Empty;
                    break;
            }

            return response;
        }

        /// <summary>
        /// Method used to call the real logic
        /// </summary>
        /// <param name="request"></param>
        /// <returns>Response object</returns>
        private ValidatorResponse ValidateLicense(ValidatorRequest request)
        {
            ValidatorResponse response = null;

            try
            {     
                // The same name is used to deserialize the request and to serialize the reply.
                // Both must match what the client uses.
                string name = "LorsaVan";
                // Only failures here or while setting the name reach the catch below. Failures
                // during validation are handled inside ValidateSurety.
                Surety surety = Surety.DeserializeSurety(request.RequestContent, name);                
                response = ValidateSurety(surety, name);
                response.ResponseName = request.RequestName;
            }
            catch (Exception ex)
            {
                // Some invalid condition was hit during the response process so send a result that
                // clearly shows that there was a failure.
                // NOTE: This result type can also mean that trying to deserialize the request object
                // and or serialize the response object failed.
                response = new ValidatorResponse();
                response.ResponseName = request.RequestName;
                response.ResponseResult = EnumValidateAgainstServerResult.Failed.ToString();

                // Even if building the message fails, the response is still returned with a fixed
                // text and the result Failed.
                try
                {
                    response.ResponseContent = GetExceptionInfo(ex);
                }
                catch
                {
                    SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), string.Empty, ex);
                    response.ResponseContent = "Unable to provide validation failure message content";
                }
            }

            return response;
        }

        /// <summary>
        /// Failures in validation or in serializing the result are caught here. ResponseResult is
        /// then left unassigned instead of Failed, and the content is empty.
        /// </summary>
        private ValidatorResponse ValidateSurety( Surety surety, string name)
        {
            ValidatorResponse response;

            Surety validSurety = null;
            response = new ValidatorResponse();

            try
            {
                LicenseValidationLogic surryLogics = new LicenseValidationLogic();
                validSurety = surryLogics.ValidateSurety(surety);
                // Set before serialization, but replaced only through the catch path, which leaves
                // it as assigned so far.
                response.ResponseResult = EnumValidateAgainstServerResult.Ok.ToString();
                response.ResponseContent = Surety.SerializeSurety(validSurety, name);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, GetCurrentMethodInfo(MethodBase.GetCurrentMethod()), "Exception raised in GetValidatedSurety", ex);
                response.ResponseContent = string.Empty;
            }

            return response;
        }

        /// <summary>
        /// Methods used to create exception messages suitable for information responses
        /// </summary>
        private string GetExceptionInfo(Exception ex)
        {
            // Produces "NAME: T MESSAGE: m SOURCE: s", followed by " INNER: " and the same text
            // for each inner exception. A null Source adds nothing.
            StringBuilder builder = new StringBuilder();
            builder.Append("NAME: ");
            builder.Append(ex.GetType().Name);
            builder.Append(" MESSAGE: ");
            builder.Append(ex.Message);
            builder.Append(" SOURCE: ");
            builder.Append(ex.Source);

            if (ex.InnerException != null)
            {
                builder.Append(" INNER: ");
                // Recurses once per inner exception, so the output grows with the length of the
                // chain.
                builder.Append(GetExceptionInfo(ex.InnerException));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds the log name of the given method.
        /// </summary>
        private static string GetCurrentMethodInfo(MethodBase method)
        {
            return Assembly.GetExecutingAssembly().GetName().Name + "." + method.DeclaringType.Name + "." + method.Name;
        }
    }
}

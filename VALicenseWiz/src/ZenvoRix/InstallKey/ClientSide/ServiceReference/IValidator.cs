/*
 * WCF service contract with one request-response operation, Validate, which sends a
 * ValidatorRequest and returns a ValidatorResponse. Its configuration name,
 * ServiceReference.IValidator, is what endpoint entries in the application configuration refer to.
 */
using ZenvoRix.InstallKey.ClientSide.ServiceReference;
using ZenvoRix.InstallKey.Common;
using System;

namespace ZenvoRix.InstallKey.ClientSide.ServiceReference
{
    [global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.IValidator")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IValidator
    {
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IValidator/Validate", ReplyAction="http://tempuri.org/IValidator/ValidateResponse")]
        ValidatorResponse Validate(ValidatorRequest request);
    }
}

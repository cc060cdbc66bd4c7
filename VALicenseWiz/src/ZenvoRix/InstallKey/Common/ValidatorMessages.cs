using System.Runtime.Serialization;

namespace ZenvoRix.InstallKey.Common
{
    /// <summary>
    /// Request sent to the validation service: the request name selects the operation and the
    /// content carries its serialized argument.
    /// </summary>
    [DataContract(Name = "ValidatorRequest", Namespace = "http://schemas.datacontract.org/2004/07/ZenvoRix.InstallKey.Common")]
    public class ValidatorRequest
    {
        /// <summary>
        /// Without an explicit Name, each data member is serialized under its property name.
        /// Renaming a property here or in ValidatorResponse therefore changes the message format
        /// that both sides must share.
        /// </summary>
        [DataMember]
        public string RequestName { get; set; }

        [DataMember]
        public string RequestContent { get; set; }
    }

    /// <summary>
    /// Answer of the validation service. ResponseName repeats the request name, ResponseResult
    /// holds an EnumValidateAgainstServerResult name and ResponseContent the serialized result.
    /// </summary>
    [DataContract(Name = "ValidatorResponse", Namespace = "http://schemas.datacontract.org/2004/07/ZenvoRix.InstallKey.Common")]
    public class ValidatorResponse
    {
        [DataMember]
        public string ResponseName { get; set; }

        [DataMember]
        public string ResponseResult { get; set; }

        [DataMember]
        public string ResponseContent { get; set; }
    }
}

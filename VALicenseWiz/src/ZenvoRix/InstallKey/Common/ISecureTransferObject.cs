using System.Runtime.Serialization;

namespace ZenvoRix.InstallKey.Common
{
    /// <summary>
    /// An object exchanged with the validation service through TransferObjectHasher.
    /// </summary>
    public interface ISecureTransferObject
    {
        string Keyset { get; set; }
    }

    /// <summary>
    /// Carries the server's clock (DateTime ticks) back to the client.
    /// </summary>
    [DataContract(Namespace = "http://schemas.zenvorix.example/InstallKey")]
    public class ServerTimeTransferObject : ISecureTransferObject
    {
        public ServerTimeTransferObject()
        {
        }

        [DataMember]
        public string Keyset { get; set; }

        [DataMember]
        public long Value { get; set; }
    }
}

using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The raw bytes of an object, and the additional bytes read by index (e.g. graph curves).
    /// </summary>
    public class RawObjectDTO
    {
        public RawObjectDTO()
        {
            // Created here because ParseRawObjectDTO adds to it directly; ReadXml replaces it with
            // a dictionary of its own.
            AdditionalBytes = new Dictionary<int, byte[]>();
        }

        public int ID { get; set; }

        public byte[] Bytes { get; set; }

        public Dictionary<int, byte[]> AdditionalBytes { get; set; }
    }
}

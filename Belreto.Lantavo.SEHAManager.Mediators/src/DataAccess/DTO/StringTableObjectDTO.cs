using System.Data;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The table read from a string table object.
    /// </summary>
    public class StringTableObjectDTO
    {
        public int ObjectID { get; set; }

        /// <summary>
        /// Shared with the domain object, because ParseStringTableObjectDTO assigns it by
        /// reference.
        /// </summary>
        public DataTable TableData { get; set; }
    }
}

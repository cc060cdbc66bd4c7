using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// A tab of a block with its objects.
    /// </summary>
    public class TabInfoDTO
    {
        public TabInfoDTO()
        {
            // Created here because ParseStructureInfo adds to it directly; the private setter
            // means the list is never replaced.
            Objects = new List<ObjectInfoDTO>();
        }

        public string Name { get; set; }

        public BlockInfoDTO BlockInfo { get; set; }

        public bool Hidden { get; set; }

        public bool FlagCanWrite { get; set; }

        public List<ObjectInfoDTO> Objects { get; private set; }
    }
}

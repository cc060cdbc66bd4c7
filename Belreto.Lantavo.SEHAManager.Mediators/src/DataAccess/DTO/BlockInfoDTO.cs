using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// A block of the actuator structure with its tabs.
    /// </summary>
    public class BlockInfoDTO
    {
        public BlockInfoDTO()
        {
            // Tabs starts as an empty list and has a private setter, so it is never null and
            // callers add tabs rather than replace the list.
            Tabs = new List<TabInfoDTO>();
        }

        public string Name { get; set; }

        public StructureInfoDTO StructureInfoDTO { get; set; }

        public bool Hidden { get; set; }

        public bool FlagCanWrite { get; set; }

        public List<TabInfoDTO> Tabs { get; private set; }
    }
}

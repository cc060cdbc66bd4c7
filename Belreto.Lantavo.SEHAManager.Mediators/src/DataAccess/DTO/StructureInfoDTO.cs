using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// The structure of the actuator: its blocks, and the flat lists of all tabs and objects.
    /// </summary>
    public class StructureInfoDTO
    {
        /// <summary>
        /// Holds only blocks that are not hidden; Tabs and Objects hold the same instances as the
        /// tree, not copies.
        /// </summary>
        public List<BlockInfoDTO> Blocks { get; set; }

        public List<ObjectInfoDTO> Objects { get; set; }

        public List<TabInfoDTO> Tabs { get; set; }

        public bool FlagCanWrite { get; set; }

        public Enum.ActuatorModel ActuatorID { get; set; }
    }
}

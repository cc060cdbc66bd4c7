using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO
{
    /// <summary>
    /// A node of the tree of objects (actuator, block, tab, object) handed to a view.
    /// </summary>
    public class SObjectDTO
    {
        /// <summary>
        /// Parent is set only here, and null marks a root. The node is not added to the parent's
        /// SubOjects, so callers add it.
        /// </summary>
        public SObjectDTO(SObjectDTO parent)
        {
            Parent = parent;
            SubOjects = new List<SObjectDTO>();
        }

        public SObjectDTO Parent { get; private set; }

        public string ID { get; set; }

        public string Name { get; set; }

        public object Value { get; set; }

        public List<SObjectDTO> SubOjects { get; private set; }
    }
}

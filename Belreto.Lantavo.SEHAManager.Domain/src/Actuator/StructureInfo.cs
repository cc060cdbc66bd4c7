namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    using System;
    using System.Collections.Generic;
    using Belreto.Lantavo.SEHAManager.Domain.Actuator.Models;

    /// <summary>
    /// Class containg structure information, used for automatic Actuator layout
    /// generation, usually filled by parsing the xml Ads file
    /// </summary>
    public class StructureInfo
    {
        /// <summary>
        /// Starts with an empty block list so FlagCanWrite works after the name-only factory.
        /// </summary>
        private StructureInfo()
        {
            Blocks = new List<BlockInfo>();
        }

        /// <summary>
        /// Class factory via ActuatorDefinition
        /// </summary>
        /// <param name="actuatorID">The Actuator model</param>
        /// <returns>A new StructureInfo Object</returns>
        public static StructureInfo Create(ActuatorModel actuatorID)
        {
            return new StructureInfo() { ActuatorID = actuatorID };
        }

        /// <summary>
        /// Class factory via ActuatorDefinition and Blocks collection
        /// </summary>
        /// <param name="actuatorID">The Actuator model</param>
        /// <param name="blocks">The actuator object container</param>
        /// <returns>A new StructureInfo Object</returns>
        public static StructureInfo Create(ActuatorModel actuatorID, List<BlockInfo> blocks)
        {
            // The list is stored as given and may be null, which makes FlagCanWrite throw.
            return new StructureInfo() { ActuatorID = actuatorID, Blocks = blocks };
        }

        /// <summary>
        /// The Actuator model
        /// </summary>
        public ActuatorModel ActuatorID { get; set; }

        /// <summary>
        /// Gets the complete object collection
        /// </summary>
        public List<BlockInfo> Blocks { get; set; }

        /// <summary>
        /// Gets a value indicating whether this structure contains at least
        /// one writable Tab
        /// </summary>
        public bool FlagCanWrite
        {
            // True when at least one visible block reports a writable, visible tab; hidden levels
            // never count.
            get
            {
                bool result = false;
                this.Blocks.ForEach(b => { if (b.FlagCanWrite && !b.Hidden) { result = true; return; } });
                return result;
            }
        }
    }
}

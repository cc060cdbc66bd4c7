namespace PRINENOR.Core
{
    using System;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Gives the information about Export Map Task
    /// </summary>
    [Serializable]
    public class ExportMapTaskDefinition : TaskDefinition
    {
        /// <summary>
        /// Gets or sets the start address.
        /// </summary>
        /// <value>The start address.</value>
        [ConfigXMLFieldAttribute("startAddress")]
        public int StartAddress { get; set; }

        /// <summary>
        /// Gets or sets the end address.
        /// </summary>
        /// <value>The end address.</value>
        [ConfigXMLFieldAttribute("endAddress")]
        public int EndAddress { get; set; }
    }//End of class
}//End of namespace

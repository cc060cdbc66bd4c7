namespace PRINENOR.Core
{
    using System;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Definition for PollingRange Element
    /// </summary>
    [Serializable]
    public class PollingRangeDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets or sets the type of the location.
        /// </summary>
        /// <value>The type of the location.</value>
        [ConfigXMLFieldAttribute("location")]
        public string LocationType { get; set; }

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

        /// <summary>
        /// Gets or sets a value indicating whether this instance is hart command.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is hart command; otherwise, <c>false</c>.
        /// </value>
        [ConfigXMLFieldAttribute("isHartCommand")]
        public bool IsHartCommand { get; set; }

        /// <summary>
        /// Gets or sets the name of the command.
        /// </summary>
        /// <value>The name of the command.</value>
        [ConfigXMLFieldAttribute("commandName")]
        public string CommandName { get; set; }

        /// <summary>
        /// Gets or sets the command number.
        /// </summary>
        /// <value>The command number.</value>
        [ConfigXMLFieldAttribute("commandNumber")]
        public string CommandNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is FF command].
        /// </summary>
        /// <value><c>true</c> if [is FF command]; otherwise, <c>false</c>.</value>
        [ConfigXMLFieldAttribute("isFFCommand")]
        public bool IsFFCommand { get; set; }
    }//End of class
}//End of namespace

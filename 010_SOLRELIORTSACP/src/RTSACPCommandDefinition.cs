using System;
using SOLRELIO.Configuration;
using SOLRELIO.DataAccess;
using SOLRELIO.Common;

namespace SOLRELIO.RTSACP
{
    #region RTSACPCommandDefinition

    /// <summary>
    /// Base for RTS-ACP item definitions; the fields below are read from XML configuration
    /// attributes.
    /// </summary>
    public class RTSACPCommandDefinition : CommandDefinition
    {      
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPCommandDefinition"/> class.
        /// </summary>
        public RTSACPCommandDefinition() { }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets XML SwReqIndex.
        /// </summary>
        [ConfigXMLField("swreqindex")]
        public int SWREQIndex { get; set; }

        /// <summary>
        /// Gets or sets XML multiplier.
        /// </summary>
        [ConfigXMLField("multiplier")]
        public Double Multiplier { get; set; }

        /// <summary>
        /// Gets or sets XML offset.
        /// </summary>
        [ConfigXMLField("offset")]
        public Double Offset { get; set; }

        /// <summary>
        /// Gets or sets XML resultIndex.
        /// </summary>
        [ConfigXMLField("resultIndex")]
        public int resultIndex { get; set; }
        #endregion
    }

    #endregion
}

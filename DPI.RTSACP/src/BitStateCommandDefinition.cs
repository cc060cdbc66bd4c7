/*
 * Bit-state item definition. The constructor sets only the read command, so WriteCommand keeps the
 * "WriteCommand" default from RTSACPCommandDefinition, and DefaultState stays an empty string
 * until the "defaultState" XML field sets it.
 */
using SOLRELIO.Configuration;

namespace SOLRELIO.RTSACP
{
    #region BitStateCommandDefinition

    public class BitStateCommandDefinition : RTSACPCommandDefinition
    {    
        /// <summary>
        /// Gets or sets the default state.
        /// </summary>
        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        #region Constructors

        public BitStateCommandDefinition()
        {
            ReadCommand = @"BitStateItemReadCommand";

            DefaultState = string.Empty;
        }

        #endregion


    }

    #endregion
}

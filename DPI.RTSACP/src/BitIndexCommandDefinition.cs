/*
 * Definition for a single bit, carrying BitPosition from the "bitPosition" XML field; its
 * constructor overwrites both RTSACPCommandDefinition command names with the bitwise-index ones.
 */
using SOLRELIO.Configuration;

namespace SOLRELIO.RTSACP
{
    public class BitIndexCommandDefinition : RTSACPCommandDefinition
    {
        /// <summary>
        /// Gets or sets the Bit position.
        /// </summary>
        [ConfigXMLField("bitPosition")] 
        public int BitPosition { get; set; }

        #region Constructors

        public BitIndexCommandDefinition()
        {
            ReadCommand = @"BitwiseIndexReadCommand";
            WriteCommand = @"BitwiseIndexWriteCommand";
        }

        #endregion
    }
}

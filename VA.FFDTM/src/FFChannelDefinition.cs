/*
 * Channel configuration extending DTMChannelDefinition with two integers, Index and SubIndex,
 * mapped to the index and subIndex XML fields through ConfigXMLField.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.DTM;
using DTMChannelDefinition = SOLRELIO.DTM.DTMChannelDefinition;

namespace SOLRELIO.FFDTM
{
    public class FFChannelDefinition : DTMChannelDefinition
    {
        [ConfigXMLField("index")]
        public int Index
        {
            get;
            set;
        }

        [ConfigXMLField("subIndex")]
        public int SubIndex
        {
            get;
            set;
        }
    }
}

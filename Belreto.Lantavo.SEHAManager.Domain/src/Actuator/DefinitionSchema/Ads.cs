/*
 * Holds the result of parsing an ADS file: its value lists, its parameter blocks and the cleaned
 * source lines.
 */
using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema
{
    public class Ads
    {
        public List<AdsList> Lists { get; set; }
        public List<AdsBlock> Blocks { get; set; }

        public string[] FileLines { get; set; }
    }

}

/*
 * Holds gauge settings on ConfigXMLField-tagged auto-properties. The limits and the optimal range
 * bounds are kept as strings, while the four radius values are integers that stay 0 until
 * assigned.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration; 
    [Serializable]
    public class GaugeControlDefinition : ControlDefinition
    {
        public GaugeControlDefinition()
        {
        }
        [ConfigXMLField("guageType")]
        public String GuageType
        {
            get; set;
        }
        /// <summary>
        /// The limits are stored as text with no parsing. This class therefore neither requires
        /// numeric values nor checks that the lower limit is below the upper limit or the optimal
        /// range lies within them.
        /// </summary>
        [ConfigXMLField("lowerLimit")]
        public String LowerLimit
        {
            get; set;
        }
        [ConfigXMLField("upperLimit")]
        public String UpperLimit
        {
            get; set;
        }
        [ConfigXMLField("optimalLow")]
        public String OptimalRangeLow
        {
            get; set;
        }
        [ConfigXMLField("optimalHigh")]
        public String OptimalRangeHigh
        {
            get; set;
        }
        /// <summary>
        /// The four radius values are independent of one another. This class enforces no ordering
        /// among them and accepts zero or negative values.
        /// </summary>
        [ConfigXMLField("radius")]
        public int Radius
        {
            get; set;
        }
        [ConfigXMLField("scaleRadius")]
        public int ScaleRadius
        {
            get; set;
        }
        [ConfigXMLField("scaleLabelRadius")]
        public int ScaleLabelRadius
        {
            get; set;
        }
        [ConfigXMLField("rangeIndicatorRadius")]
        public int RangeIndicatorRadius
        {
            get; set;
        }
        [ConfigXMLField("disableNote")]
        public String DisableNote
        {
            get; set;
        }

    }
}

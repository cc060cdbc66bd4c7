/*
 * Declares three serializable definition types that add no members of their own: a range control
 * built on the line control definition, a chart control and a data point.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class RangeControlDefinition : LineControlDefinition
    {
 
    }

    [Serializable]

    public class ChartControlDefinition : ControlDefinition
    {
        public ChartControlDefinition()
        {
        }
    }

    [Serializable]
    public class DataPointDefinition : ControlDefinition
    {
        public DataPointDefinition()
        {
        }
    }
}

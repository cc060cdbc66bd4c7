/*
 * Shared base for wrappers that hold a late-bound COM handle; both Range overloads build a Range
 * from that handle.
 */
using System;

namespace Belreto.Framework.Report.Excel
{
    public abstract class AbstractRangeContainer
    {
        internal object comObject;

        public Range Range(string rangeName)
        {
            return new Range(this, rangeName);
        }

        public Range Range(string rangeFrom, string rangeTo) 
        {
            return new Range(this, rangeFrom, rangeTo);
        }

    }
}

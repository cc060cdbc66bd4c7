namespace SOLRELIO.FF
{
    using System;
    using NationalInstruments.FieldBus.ElementHandler;
    using NationalInstruments.FieldBus.ParameterHandler;

    /// <summary>
    /// Domain Parameter
    /// </summary>
    public class DomainParameterFrame : FFFrame
    {
        /// <summary>
        /// National Instruments domain parameter object.
        /// </summary>
        private DomainParameter _DomainParameter = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainParameterFrame"/> class.
        /// </summary>
        /// <param name="index">Index of parameter.</param>
        /// <param name="subIndex">Sub index of parameter.</param>
        public DomainParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainParameterFrame"/> class.
        /// </summary>
        /// <param name="paramete">National Instruments parameter.</param>
        /// <param name="index">Index of parameter.</param>
        /// <param name="subIndex">Sub index of parameter.</param>
        public DomainParameterFrame(Parameter paramete, int index, int subIndex)
            : base(index, subIndex, false)
        {
            // The `as` cast yields null rather than throwing for a parameter of another type. A
            // mismatched parameter therefore leaves this field null, the same as the index-only
            // constructor.
            _DomainParameter = paramete as DomainParameter;
        }
    }
}

namespace SOLRELIO.FF
{
    using System;
    using NationalInstruments.FieldBus.ElementHandler;
    using NationalInstruments.FieldBus.ParameterHandler;

    /// <summary>
    /// Event Parameter
    /// </summary>
    public class EventParameterFrame : FFFrame
    {
        /// <summary>
        /// National Instruments event parameter.
        /// </summary>
        private EventParameter _EventParameter = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventParameterFrame"/> class.
        /// </summary>
        /// <param name="index">Index of parameter.</param>
        /// <param name="subIndex">Sub index of parameter.</param>
        public EventParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventParameterFrame"/> class.
        /// </summary>
        /// <param name="paramete">National Instruments parameter.</param>
        /// <param name="index">Index of parameter.</param>
        /// <param name="subIndex">Sub index of parameter.</param>
        public EventParameterFrame(Parameter paramete, int index, int subIndex)
            : base(index, subIndex, false)
        {
            // The `as` cast yields null rather than throwing for a parameter of another type. A
            // mismatched parameter therefore leaves this field null, the same as the index-only
            // constructor.
            _EventParameter = paramete as EventParameter;
        }
    }
}

namespace SOLRELIO.FF
{
    using NationalInstruments.FieldBus.ElementHandler;
    using NationalInstruments.FieldBus.ParameterHandler;

    /// <summary>
    /// Simple Parameter
    /// </summary>
    public class PIParameterFrame : FFFrame
    {
        /// <summary>
        /// National Instruments parameter.
        /// </summary>
        private PIParameter _PIParameter = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="PIParameterFrame"/> class.
        /// </summary>
        /// <param name="index">Index of parameter.</param>
        /// <param name="subIndex">Sub index of parameter.</param>
        public PIParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PIParameterFrame"/> class.
        /// </summary>
        /// <param name="paramete">National Instruments parameter.</param>
        /// <param name="index">Index of parameter.</param>
        /// <param name="subIndex">Sub index of parameter.</param>
        public PIParameterFrame(Parameter paramete, int index, int subIndex)
            : base(index, subIndex, false)
        {
            // The `as` cast yields null rather than throwing for a parameter of another type. A
            // mismatched parameter therefore leaves this field null, the same as the index-only
            // constructor.
            _PIParameter = paramete as PIParameter;
        }
    }
}

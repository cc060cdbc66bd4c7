namespace SOLRELIO.FF
{
    /// <summary>
    /// A parameter of an FF request or reply (packing rules from its FFParamDefinition), also
    /// kept by the polling data sources as the last value read under an item name.
    /// </summary>
    public class FFParameter : SOLRELIO.Core.Parameter
    {
        /// <summary>
        /// Leaves the name and data type null and the length zero.
        /// </summary>
        public FFParameter()
            : base(null, null, 0)
        {
        }

        public FFParameter(string name, string dataType, int length)
            : base(name, dataType, length)
        {
        }

        /// <summary>
        /// Unpacks the parameter bytes of a reply received through the DTM command tunnel; the
        /// tunnel hands the parameter bytes over in the device's own layout, so they unpack as a
        /// direct reply does.
        /// </summary>
        /// <param name="parameterData">The bytes of this parameter.</param>
        /// <param name="commandDefinition">The command the reply belongs to.</param>
        public void DTMUnpack(byte[] parameterData, FFCommandDefinition commandDefinition)
        {
            Unpack(parameterData);
        }
    }
}

namespace PRINENOR.FF
{
    /// <summary>
    /// Class holding constants for FF
    /// </summary>
    internal class VAFFConstants
    {
        /// <summary>
        /// Device type code for XTEMasterController
        /// </summary>
        public const int XTE3KLegacyDeviceTypeCode = 1;

        /// <summary>
        /// Manufacturer ID for Velledex
        /// </summary>
        public const int XTE3KManufactureId = 4344134;

        /// <summary>
        /// Software version ID for XTE3K
        /// </summary>
        public const int XTE3KLegacyDeviceSoftwareVersionID = 36864;
        
        /// <summary>
        /// Software version ID for ICON3K
        /// </summary>
        public const int ICON3KLegacyDeviceSoftwareVersionID = 36865;
       
        /// <summary>
        /// Manufacturer Id for Lantavo SOLOFF as hex string
        /// </summary>
        public const string LantavoSOLOFFManufacturerID = "424946";

        /// <summary>
        /// The AV value that identifies a device as a Lantavo ICON. Also a match on the JS value 'Value'
        /// </summary>
        public const string ActuatorSizeValueForLantavo = "ICO";

        /// <summary>
        /// The AV value that identifies a device as a Lantavo ICON. Also a match on the JS value 'Value'
        /// </summary>
        public const string ActuatorSizeValueForLantavo_IC3 = "IC3";

        /// <summary>
        /// The AV value that identifies a device as a Pellalor XTE. Also a match on the JS value 'Value'
        /// </summary>
        public const string ActuatorSizeValueForPellalor = "XTE";

        /// <summary>
        /// Tag name constant kept alongside the actuator size matches; it is not read anywhere in
        /// this finder.
        /// </summary>
        public const string ActTagName = "ACT";

        /// <summary>
        /// Constant for DortaTro DTM id.
        /// </summary>
        public const string DortaTro = "DortaTro";
    }
}

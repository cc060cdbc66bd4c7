namespace SOLRELIO.Common
{
    /// <summary>
    /// Represents CommPort Type 
    /// </summary>
    public enum CommPortType
    {
        /// <summary>
        /// Serial Type
        /// </summary>
        Serial = 0,

        /// <summary>
        /// USB Port Type
        /// </summary>
        USB = 1,

        /// <summary>
        /// If All Ports Selected
        /// </summary>
        /// <remarks>For Device Filtering base on port type,Devices are not required to configured with CommPortType </remarks>
        AllPorts = 2,
    }
}

namespace SOLRELIO.Common
{
    /// <summary> 
    /// Defines the IOStatus for the Monitor, Configure and Calibration tab
    /// Defined IOStatus for the last input output operation
    /// </summary>
    public enum IOStatus
    {
        /// <summary> Error</summary>
        Error = 0,

        /// <summary>Warning</summary>
        Warning = 1,

        /// <summary>Good</summary>
        Good = 2,

        /// <summary>Edit</summary>
        Edit = 3,

        /// <summary> Onload</summary>
        Onload = 4,

        /// <summary> On dynamic read</summary>
        OnDynamicRead = 5,
    }
}

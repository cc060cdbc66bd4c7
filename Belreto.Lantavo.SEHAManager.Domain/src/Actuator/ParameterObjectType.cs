namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    /// <summary>
    /// Define the type of parameter
    /// </summary>
    public enum ParameterObjectType
    {
        /// <summary>
        /// Both data types shown here pass Simple.
        /// </summary>
        Simple,
        Record,
        Array
    }
}

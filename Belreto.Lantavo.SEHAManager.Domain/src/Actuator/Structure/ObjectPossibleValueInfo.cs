namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Structure
{
    using System;

    /// <summary>
    /// Class represents Low Level Object possible values, useful to create an Enumeration
    /// </summary>
    public class ObjectPossibleValueInfo
    {
        /// <summary>
        /// Description defaults to an empty string, but the factory stores whatever is passed,
        /// including null.
        /// </summary>
        private ObjectPossibleValueInfo()
        {
            Description = string.Empty;
        }

        /// <summary>
        /// Class Factory
        /// </summary>
        /// <param name="code">Possible value</param>
        /// <param name="description">Possible value description</param>
        /// <returns>New ObjectPossibleValueInfo Object</returns>
        public static ObjectPossibleValueInfo Create(short code, string description)
        {
            // Code is a short; ObjectInfo compares it against the object's Min and Max as doubles.
            return new ObjectPossibleValueInfo() { Code = code, Description = description };
        }

        /// <summary>
        /// Gets the Possible value
        /// </summary>
        public short Code { get; private set; }

        /// <summary>
        /// Gets the Possible Value Description
        /// </summary>
        public string Description { get; private set; }
    }
}

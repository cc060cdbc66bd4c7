using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    /// <summary>
    /// All actuator object can implements this interface
    /// </summary>
    public interface IComplexObject
    {
        /// <summary>
        /// Identifies the object in ObjectExceptionToLog entries, which are built from ID and
        /// ShortName.
        /// </summary>
        string ID { get; }
        string ShortName { get; }
        /// <summary>
        /// The low-level identifiers this object maps onto.
        /// </summary>
        int[] LowLevelID { get; }
        /// <summary>
        /// A function to call to check the sanity of the object. A sane object 
        /// satisfies the following contions: 
        ///     * the internal state (that is, the value of its public and protected properties)
        ///       is coherent with its class definition
        ///     * its functions work as expected
        ///     * implementation of all functions is consistent with their description
        /// </summary>
        /// <param name="ErrorList">A list in which to add see ObjectExceptionToLog object
        /// indicating the fault that has been detected in the object.</param>
        /// <returns>If all ok returns True, otherwise returns False</returns>
        bool CheckLowLevCorrectness(IList<ObjectExceptionToLog> ErrorList);
    }
}

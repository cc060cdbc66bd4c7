namespace SOLRELIO.Common
{
    /// <summary>
    /// logging event categories 
    /// </summary>
    public enum EventCategories
    {
        /// <summary>
        /// Administrative event Category
        /// </summary>
        Administrative = 0,      // These events are related to an entire machine.

        /// <summary>
        /// Configuration Event Category
        /// </summary>
        Configuration = 1,       // These events are related to updating server configuration values.

        /// <summary>
        /// Database Event Category
        /// </summary>
        Database = 2,            // These events are specific to operations in a backend database

        /// <summary>
        /// Diagnostic Event Category
        /// </summary>
        Diagnostic = 3,          // These events are used to trace details of operations for the purpose of debugging.

        /// <summary>
        /// System Event Category
        /// </summary>
        System = 4,		         // These events are used to record more technical details related to the internal processing of operations.

        /// <summary>
        /// Application Event Category
        /// </summary>
        Application = 5,         // These events are related to the application itself, such as its start.

        /// <summary>
        /// Warning Event Category
        /// </summary>
        Warning = 6              // These events record warnings shown to the user.
    }
}

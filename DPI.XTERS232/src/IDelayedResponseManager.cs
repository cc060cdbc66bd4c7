using System;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Raises DRRequestExecution on a timer once SetDRExecutionCycle has been called, and is
    /// disposed to stop it.
    /// </summary>
    internal interface IDelayedResponseManager : IDisposable
    {
        /// <summary>
        /// Sets the execution cycle duration and instantiates a timer that fires the set Execution function.
        /// </summary>
        void SetDRExecutionCycle();

        /// <summary>
        /// Occurs when [transaction success].
        /// </summary>
        event DRRequestExecutionDelegate DRRequestExecution;

        /// <summary>
        /// Gets a value indicating whether [is DR active].
        /// </summary>
        bool IsDRActive { get; }
    }
}

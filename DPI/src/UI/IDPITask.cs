using SOLRELIO.Network;
using SOLRELIO.Common;
namespace SOLRELIO.UI
{
    /// <summary>
    /// DPI Task
    /// A Task can be a read or a write operation.  
    /// It is long running and can be cancelled.
    /// </summary>
    public interface IDPITask : System.IDisposable
    {
        /// <summary>
        /// Name of the Task
        /// </summary>
        string Name { get; }

        /// <summary>
        /// ID of the task
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Status of the Task
        /// </summary>
        SOLRELIOTaskStatus Status{get;}

        /// <summary>
        /// Priority of the Task
        /// </summary>
        int Priority{get;}

        /// <summary>
        /// Starts the task
        /// </summary>
        bool Start();

        /// <summary>
        /// Stops and deletes the task
        /// </summary>
        bool Stop();

        /// <summary>
        /// Resumes a paused or aborted task
        /// Can also be used to restart another task after completing previous task
        /// </summary>
        void Resume();

        /// <summary>
        /// Pauses the task. This is convenient way of temprorarily stopping the task
        /// while blocking the device on which it is running
        /// </summary>
        void Pause();

        /// <summary>
        /// Aborts a running task and throws InvalidOperationException if a task is not running
        /// </summary>
        void Abort();
    }
}

/*
 * Declares the parameterless callback type used by the DRRequestExecution event.
 */
namespace SOLRELIO.XTERS232
{
    public delegate void DRRequestExecutionDelegate();
}

/*
 * Declares the delayed-response state codes and an internal disposable contract exposing an
 * execution event, a cycle setter and an active flag.
 */
using System;
using SOLRELIO.Util;

namespace SOLRELIO.HartDTM
{
    #region Enumerations
    enum DelayedResponse
    {
        Busy = 0x20,
        Initiate = 0x21,
        Running = 0x22,
        Dead = 0x23
    }
    #endregion

    public delegate void DRRequestExecutionDelegate();

    internal interface IDelayedResponseManager : IDisposable
    {
        event DRRequestExecutionDelegate DRRequestExecution;
        void SetDRExecutionCycle();
        bool IsDRActive { get; }
    }
}

/*
 * Disposable contract for a named operation tied to a device, control and operation definitions,
 * and a resource provider; Execute returns a bool.
 */
using System;
using SOLRELIO.Localization;
using SOLRELIO.Network;

namespace SOLRELIO.Common
{
    public interface IOperation : IDisposable
    {
        bool Execute();
        string Name { get; set; }
        IDevice Device { get; set; }
        IResourceProvider ResourceProvider { get; }
        ControlDefinition ControlDefinition { get; set; }
        OperationDefinition OperationDefinition { get; set; }
    }
}

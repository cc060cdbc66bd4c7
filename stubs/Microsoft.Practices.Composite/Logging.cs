// Stand-in for the logging namespace of Prism 2 / Composite Application Library
// (Microsoft.Practices.Composite.dll), not served by NuGet. The callers only import the namespace.
namespace Microsoft.Practices.Composite.Logging
{
    /// <summary>
    /// Logger of the composite library.
    /// </summary>
    public interface ILoggerFacade
    {
        void Log(string message);
    }
}

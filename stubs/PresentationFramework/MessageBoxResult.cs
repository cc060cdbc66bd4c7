// Stand-in for the WPF assembly PresentationFramework, for test runs under Mono only (Mono has no
// WPF; no program references this project). Mono's runtime binder for C# `dynamic` resolves every
// type that the calling assembly references; VA.Database (SQLDatabase uses `dynamic` throughout)
// references one WPF type, the result of SOLRELIOMessageBox.Show. Mono also loads a class only
// when the types of its fields load: VA.Device's device holds its progress window (a Window) in a
// field. Only these two types are here; nothing of them runs.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Empty and with no base class here, unlike WPF, where Window derives from ContentControl and
    /// can be shown.
    /// </summary>
    public class Window
    {
    }
}
